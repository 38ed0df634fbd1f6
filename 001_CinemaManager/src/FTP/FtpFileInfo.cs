namespace FTP
{
    /// <summary>
    /// Details of a single file entity on an FTP server
    /// </summary>
    public class FtpFileInfo
    {
        private string m_parentDirectory = "";
        private string _name;
        private long _size;
        private string _attributes;

        /// <summary>
        /// Simple constructor
        /// </summary>
        public FtpFileInfo()
        {
        }

        /// <summary>
        /// Create an FTP item with known path
        /// </summary>
        public FtpFileInfo(string path)
        {
            ParentDirectory = path;
        }

        /// <summary>
        /// Parse a directory listing line into name, size and attributes
        /// </summary>
        /// <param name="fileString">Ftp directory listing</param>
        public void ParseFileString(string fileString)
        {
            // Columns are fixed: attributes are the first ten characters, size is characters 30 to
            // 39, and the name runs from 54 to the end. A line shorter than 54 characters throws,
            // as does a non-numeric size field.
            Name = fileString.Substring(54);
            Size = long.Parse(fileString.Substring(30, 10));
            Attributes = fileString.Substring(0, 10);
        }

        /// <summary>
        /// Parent directory of this item
        /// </summary>
        public string ParentDirectory
        {
            get { return m_parentDirectory; }
            set
            {
                // Null is stored as empty, so the getter never returns null.
                if (value == null) value = "";
                m_parentDirectory = value;
            }
        }

        /// <summary>
        /// Name of this item
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (value == null) value = "";
                _name = value;
            }
        }

        /// <summary>
        /// Size of this item
        /// </summary>
        public long Size
        {
            get { return _size; }
            set { _size = value; }
        }

        /// <summary>
        /// Attributes of this item
        /// </summary>
        public string Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        /// <summary>
        /// Method to determine if this file is a directory, or a subdirectory
        /// </summary>
        /// <returns>True if a directory, false if a file</returns>
        public bool IsDirectory()
        {
            // Throws if Attributes was never set or is empty; a leading 'd' marks a directory.
            return (_attributes[0] == 'd');
        }

        /// <summary>
        /// Give back the fully qualified path to this file or folder
        /// </summary>
        /// <returns>Path on server</returns>
        public override string ToString()
        {
            // With an empty parent directory the result starts at the root, e.g. "/movie.mp4".
            return ParentDirectory + "/" + Name;
        }
    }
}
