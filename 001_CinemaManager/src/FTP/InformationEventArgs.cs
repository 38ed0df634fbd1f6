/*
 * Carries a message text with its SourceLevels severity; the one-argument constructor sets the
 * level to Information.
 */
using System.Diagnostics;

namespace FTP
{
    public class InformationEventArgs
    {
        public string _message;
        public SourceLevels _level;
        public string Message { get { return _message; } }
        public SourceLevels Level { get { return _level; } }

        public InformationEventArgs(string message) : this(message, SourceLevels.Information)
        {
        }
        public InformationEventArgs(string message, SourceLevels level)
        {
            _message = message;
            _level = level;
        }

    }

}
