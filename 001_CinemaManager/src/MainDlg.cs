/*
 * Runs the main window of a monitoring console: a grid whose first two rows are column headers and
 * whose later rows are devices, each tagged with its serial number, plus a log pane for the
 * selected device. Once the form is shown, a background thread keeps a websocket connection to the
 * configured host. Incoming JSON messages add, gray out or update device rows, and each status
 * line is appended to a per-device log file. Columns, device order and macros are loaded from and
 * saved to Settings.txt, and configuration.json is also written for FTP upload. Macros run over
 * the websocket after a confirmation, and device rows can be reordered by dragging.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Drawing;
using Newtonsoft.Json;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CinemaManager
{
    public partial class MainDlg : Form
    {
        public const string REGISTRY_ROOT = "HKEY_CURRENT_USER";
        /// <summary>
        /// Registry key under the current user that holds the "Host" value read at load and written
        /// by the host dialog.
        /// </summary>
        public const string CINEMA_MANAGER_KEY = "HKEY_CURRENT_USER\\Software\\EVRARIA\\Cinema Manager";

        /// <summary>
        /// Host for both the websocket connection and the FTP upload. MainDlg_Load replaces it with
        /// the registry value, and the connection thread reconnects when it changes.
        /// </summary>
        private String _host = "10.0.0.231";
        /// <summary>
        /// Static and shared by name across the program. Each key is a macro name that
        /// LoadSettings, a "macro_names" message or the visibility dialog registers. Duplicate
        /// names keep the first entry.
        /// </summary>
        public static Dictionary<String, MacroInfo> _macros = new Dictionary<string, MacroInfo>();
        /// <summary>
        /// Holds only devices that are connected now: "connect" adds an entry and "disconnected"
        /// removes it. Gray rows therefore have no entry, and the handlers test for this before
        /// they act.
        /// </summary>
        private Dictionary<String, JniorInfo> _jniorInfoBySerialNumber = new Dictionary<string, JniorInfo>();
        /// <summary>
        /// Mirrors the grid columns between Name and Miscellaneous, so grid column c maps to
        /// _columns[c - 1]. Miscellaneous itself is never stored here.
        /// </summary>
        private List<ColumnInfo> _columns = new List<ColumnInfo>();
        /// <summary>
        /// Serial numbers in saved display order. Row r of the grid (r &gt;= 2) is meant to match
        /// position r - 2, which the drag-drop handler relies on when it reinserts.
        /// </summary>
        private List<String> _deviceOrder = new List<string>();
        /// <summary>
        /// Display rectangle of the row that the left button went down on. Rectangle.Empty means no
        /// drag is pending, and Paint draws the drop marker only while this is set.
        /// </summary>
        private Rectangle dragBoxFromMouseDown;
        private int rowIndexFromMouseDown;
        private int rowIndexOfItemUnderMouseToDrop;
        private String _connectionInfo;
        bool _logWebSocketError = true;
        WebSocketConnection _webSocketClient = null;
        /// <summary>
        /// Set to the time of the latest right-click on a device row.
        /// </summary>
        private DateTime start = DateTime.Now;
        /// <summary>
        /// Win32 WM_SETREDRAW message. It is sent with 0 to stop the rich text box from repainting
        /// and with 1 to resume, so a full log reload draws once.
        /// </summary>
        private const int WM_SETREDRAW = 11;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Which section of Settings.txt is being read. Lines before any section header are in None
        /// and are ignored.
        /// </summary>
        private enum LOAD_STATE
        {
            None,
            LoadDevice,
            LoadColumn,
            LoadMacro
        }

        public MainDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads Settings.txt line by line. A header line such as "## Columns ##" (any case)
        /// switches the section, blank lines and other lines starting with '#' are skipped, and
        /// every other line is handled by the current section. Nothing happens if the file does not
        /// exist.
        /// </summary>
        private void LoadSettings()
        {
            String strFile = Path.Combine(Constants.USER_DIRECTORY, "Settings.txt");
            if( File.Exists(strFile) == true)
            {
                using (FileStream fs = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        LOAD_STATE eState = LOAD_STATE.None;
                        String line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            String[] parts;

                            if (String.IsNullOrEmpty(line))
                                continue;
                            else if( line.Equals("## devices ##", StringComparison.CurrentCultureIgnoreCase ))
                                eState = LOAD_STATE.LoadDevice;
                            else if (line.Equals("## columns ##", StringComparison.CurrentCultureIgnoreCase))
                                eState = LOAD_STATE.LoadColumn;
                            else if (line.Equals("## macros ##", StringComparison.CurrentCultureIgnoreCase))
                                eState = LOAD_STATE.LoadMacro;
                            else
                            {
                                // This test runs after the header checks, so "## devices ##"
                                // switches sections and is not treated as a comment.
                                if (line.Trim().StartsWith("#"))
                                    continue;

                                parts = line.Split(',');
                                switch (eState)
                                {
                                    case LOAD_STATE.LoadDevice:
                                        // A device line is "serial,hostname", and only the serial
                                        // is kept. The host name is learned again when the device
                                        // connects.
                                        _deviceOrder.Add(parts[0]);
                                        break;
                                    case LOAD_STATE.LoadColumn:
                                        {
                                            // AddColumn runs before the Miscellaneous column
                                            // exists here, so loaded columns are appended in file
                                            // order and Miscellaneous later lands after them.
                                            ColumnInfo column = ColumnInfo.ParseJson(line);
                                            AddColumn(column, column.HeaderText);
                                        }
                                        break;
                                    case LOAD_STATE.LoadMacro:
                                        {
                                            MacroInfo macro = MacroInfo.ParseJson(line);
                                            // A macro seen twice keeps its first definition,
                                            // including its Visible flag.
                                            if (!_macros.ContainsKey(macro.MacroName))
                                            {
                                                Console.WriteLine("Adding " + macro.MacroName);
                                                _macros.Add(macro.MacroName, macro);
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites Settings.txt with three sections in the order LoadSettings expects, then writes
        /// configuration.json with the same columns and devices for publishing. The lock on the
        /// form is also taken by the per-device log writer and the log reader, so the file writes
        /// never overlap.
        /// </summary>
        private void SaveSettings()
        {
            lock (this)
            {
                JArray jaColumns = new JArray();
                JArray jaDevices = new JArray();

                String strFile = Path.Combine(Constants.USER_DIRECTORY, "Settings.txt");
                using (FileStream fs = new FileStream(strFile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine("## Devices ##");
                        // Only devices in _deviceOrder that are connected now are written. A
                        // device whose entry was removed on disconnect drops out of the saved
                        // order until it connects again.
                        foreach (String serialNumber in _deviceOrder)
                        {
                            String hostName = "";
                            if (_jniorInfoBySerialNumber.ContainsKey(serialNumber))
                            {
                                JniorInfo ji = _jniorInfoBySerialNumber[serialNumber];
                                jaDevices.Add(ji.GetJson());
                                hostName = ji.HostName;
                                sw.WriteLine(serialNumber + "," + hostName);
                            }
                        }
                        sw.WriteLine("## Columns ##");
                        foreach (ColumnInfo column in _columns)
                        {
                            if( column.HeaderText.Equals("miscellaneous", StringComparison.CurrentCultureIgnoreCase))
                                continue;       // Don't save the miscellaneous column

                            jaColumns.Add(column.GetJson());
                            // Each column is one JSON object on a single line, so LoadSettings can
                            // parse it with ColumnInfo.ParseJson line by line.
                            sw.WriteLine(column.GetJson().ToString(Formatting.None));
                        }
                        sw.WriteLine("## Macros ##");
                        foreach (KeyValuePair<String, MacroInfo> kvp in _macros)
                        {
                            sw.WriteLine(kvp.Value.GetJson().ToString(Formatting.None));
                        }
                    }
                }

                // create a configuration json file with the columns and devices that can be uploaded to the host.
                String fileName = Path.Combine(Constants.USER_DIRECTORY, "configuration.json");
                // The file holds one object, {"Columns": [...], "Devices": [...]}, whose arrays
                // are filled by the loop above. publishConfigurationToolStripMenuItem_Click
                // uploads it.
                using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        JObject jo = new JObject();
                        jo.Add("Columns", jaColumns);
                        jo.Add("Devices", jaDevices);
                        string configuration = jo.ToString();
                        sw.Write(configuration);
                    }
                }
            }
        }

        /// <summary>
        /// Status keys from devices map to grid columns by lowercased header text. For example,
        /// "Status" and "STATUS" both find the column named "status", and any unmatched key falls
        /// back to the Miscellaneous column.
        /// </summary>
        private DataGridViewColumn GetColumnByName(String columnName)
        {
            DataGridViewColumn dgvColumn = dataGridView1.Columns[columnName.ToLower()];   // AddColumn names the columns in lower case

            if (dgvColumn == null)
                dgvColumn = dataGridView1.Columns["miscellaneous"];  // always returns a valid column

            return dgvColumn;
        }

        /// <summary>
        /// Linear scan of row tags. The two header rows have no tag, so they never match. Returns
        /// -1 for a serial that has no row.
        /// </summary>
        private int GetRowBySerialNumber(String serialNumber)
        {
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                if (row.Tag != null && ((String)row.Tag).Equals(serialNumber))
                {
                    return row.Index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Position of the serial in the saved order, or -1 when the device has never been saved or
        /// seen.
        /// </summary>
        private int GetSavedDeviceIndex(String serialNumber)
        {
            int index = 0;
            foreach (String device in _deviceOrder)
            {
                if (device.Equals(serialNumber))
                    return index;
                index++;
            }

            return -1;
        }

        /// <summary>
        /// Makes sure a device has a row and leaves that row light gray, which marks it as not
        /// connected; the "connect" handler turns it black after this call. An existing row is only
        /// re-tagged and re-styled. A new row for a known device goes into its saved place, and an
        /// unknown device is appended at the end and added to the saved order.
        /// </summary>
        private void AddAuditorium(String serialNumber, String name)
        {
            int row = GetRowBySerialNumber(serialNumber);

            if (row == -1)
            {
                int index = GetSavedDeviceIndex(serialNumber);
                
                if( index != -1 )
                {
                    // Finds the first device row whose saved position is greater and inserts
                    // before it. For example, with the saved order [A, B, C] and rows A at 2 and C
                    // at 3, adding B (position 1) skips A (0), stops at C (2) and inserts at row
                    // 3. Rows whose serial is not in the order return -1 and never stop the scan.
                    for (row = 2; row < dataGridView1.Rows.Count; row++)
                    {
                        DataGridViewRow dgvRow = dataGridView1.Rows[row];
                        int savedIndex = GetSavedDeviceIndex((String)dgvRow.Tag);
                        if (index < savedIndex)
                        { 
                            dataGridView1.Rows.Insert(dgvRow.Index, new object[] {});
                            statusConnectionCount.Text = "Connection Count: " + (dataGridView1.Rows.Count - 2);
                            break;
                        }
                    }
                    // The loop ran to the end without inserting, so no later-saved device is shown
                    // and the row goes at the bottom.
                    if (row == dataGridView1.Rows.Count)
                    {
                        row = dataGridView1.Rows.Add();
                        statusConnectionCount.Text = "Connection Count: " + (dataGridView1.Rows.Count - 2);
                    }

                    // Labels each macro button in the new row with its column's macro name. Text
                    // columns stay empty until status messages arrive.
                    foreach( DataGridViewColumn dgvColumn in dataGridView1.Columns )
                    {
                        if (dgvColumn.GetType() == typeof(DataGridViewButtonColumn))
                        {
                            ColumnInfo ci = _columns[dgvColumn.Index - 1];  // -1 because the 0th column is the Auditorium name

                            SetText(ci.MacroName, row, dgvColumn.Index);
                        }
                    }
                }
                else
                {
                    row = dataGridView1.Rows.Add();
                    foreach (DataGridViewColumn dgvColumn in dataGridView1.Columns)
                    {
                        if (dgvColumn.GetType() == typeof(DataGridViewButtonColumn))
                        {
                            ColumnInfo ci = _columns[dgvColumn.Index - 1];  // -1 because the 0th column is the Auditorium name

                            SetText(ci.MacroName, row, dgvColumn.Index);
                        }
                    }
                    statusConnectionCount.Text = "Connection Count: " + (dataGridView1.Rows.Count - 2);
                    _deviceOrder.Add(serialNumber);

                }
                // The name is set on a later message-loop pass, after the row's tag and style
                // below are applied.
                this.BeginInvoke((MethodInvoker) delegate
                {
                    SetText(name, row, 0);
                });
            }
            // From here on, both new and existing rows are tagged with the serial number and drawn
            // light gray.
            dataGridView1.Rows[row].Tag = serialNumber;
            dataGridView1.Rows[row].DefaultCellStyle = new DataGridViewCellStyle();
            dataGridView1.Rows[row].DefaultCellStyle.ForeColor = Color.LightGray;

        }
        /// <summary>
        /// The connection thread starts only once the form is shown, because it calls Invoke at
        /// once and needs the window handle. As a background thread, it does not keep the process
        /// alive after the form closes.
        /// </summary>
        private void MainDlg_Shown(object sender, EventArgs e)
        {
            Thread clientThread = new Thread(new ThreadStart(WebSocketConnectionThreadProc));
            clientThread.IsBackground = true;
            clientThread.Start();
        }

        private void MainDlg_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sets up the window in a required order. BuildGrid creates the Name column and the two
        /// header rows, LoadSettings appends the saved columns, and Miscellaneous is added last so
        /// it stays the final column, before which later columns are inserted.
        /// </summary>
        private void MainDlg_Load(object sender, EventArgs e)
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            // The title joins a fixed prefix with the product name from the assembly's
            // AssemblyProductAttribute.
            Text = String.Format("EVRARIA {0}", ((AssemblyProductAttribute)attributes[0]).Product);

            Version ver = Assembly.GetEntryAssembly().GetName().Version;
            this.toolStripVersion.Text = "Version: " + ver.ToString();

            // Registry.GetValue returns the given default when the value is missing, and null when
            // the key itself does not exist. In that case the field initializer's host is kept.
            String host = (String)Registry.GetValue(MainDlg.CINEMA_MANAGER_KEY, "Host", "10.0.0.61");
            if (host != null)
            {
                _host = host;
            }

            BuildGrid();
            // Clears the selection that the grid gives its first row by default, so no device log
            // is shown at start.
            this.dataGridView1.Rows[0].Selected = false;
            LoadSettings();

            AddColumn(new ColumnInfo("Miscellaneous"), "Miscellaneous");

            // set the left and right columns for the headers
            int left = 1;
            // Groups neighbouring columns that share the same top-row group text into one merged
            // header. For example, if columns 1 and 2 hold "Audio" and column 3 holds "", then at
            // i = 3 cells 1 and 2 get LeftColumn 1 and RightColumn 2, and a new group starts at 3.
            for (int i = 2; i < this.dataGridView1.Columns.Count; i++)
            {
                if ( this.dataGridView1.Rows[0].Cells[i].Value.Equals(this.dataGridView1.Rows[0].Cells[i - 1].Value) == false)
                {
                    // check all the old cells
                    for (int j = left; j < i; j++)
                    {
                        if (this.dataGridView1.Rows[0].Cells[j] is HMergedCell)
                        {
                            HMergedCell hmc = (HMergedCell)this.dataGridView1.Rows[0].Cells[j];
                            hmc.LeftColumn = left;
                            hmc.RightColumn = i - 1;
                        }
                    }

                    left = i;
                }
            }
        }

        /// <summary>
        /// Adds a grid column for a ColumnInfo and returns its index. A column with no macro name
        /// becomes a text column, and one with a macro name becomes a button column whose cells are
        /// colored with the column's color. Text is split on '_' to fill the two header rows.
        /// </summary>
        private int AddColumn(ColumnInfo columnInfo, String text)
        {
            DataGridViewColumn miscellaneousColumn = dataGridView1.Columns["miscellaneous"];
            if (!columnInfo.HeaderText.Equals("miscellaneous", StringComparison.CurrentCultureIgnoreCase))
            {
                // Miscellaneous is kept out of _columns so that the grid index minus one stays a
                // valid index into _columns for every column before it.
                _columns.Add(columnInfo);
            }

            int columnIndex = -1;
            // Once Miscellaneous exists, new columns go just before it. Until then, as during
            // LoadSettings and when Miscellaneous itself is added, columns are appended.
            if (miscellaneousColumn != null)
            {
                // Insert the new column before the miscellaneous column.
                DataGridViewColumn newColumn = String.IsNullOrEmpty(columnInfo.MacroName) ? (DataGridViewColumn)new DataGridViewTextBoxColumn() : new DataGridViewButtonColumn();
                newColumn.Name = columnInfo.HeaderText.ToLower();
                newColumn.HeaderText = columnInfo.HeaderText;
                newColumn.Tag = columnInfo;
                if (newColumn.CellTemplate.GetType() == typeof(DataGridViewButtonCell))
                {
                    ((DataGridViewButtonCell)newColumn.CellTemplate).Style.BackColor = columnInfo.Color;
                    ((DataGridViewButtonCell)newColumn.CellTemplate).Style.ForeColor = columnInfo.Color;
                }
                columnIndex = miscellaneousColumn.Index;
                // Inserting at Miscellaneous's old index shifts Miscellaneous one place right, and
                // columnIndex now points at the new column.
                dataGridView1.Columns.Insert(columnIndex, newColumn);
                if (newColumn is DataGridViewButtonColumn)
                {
                    // Rows from 2 onward are devices. Their new button cells get the macro name as
                    // their label, as AddAuditorium does for new rows.
                    for (int row = 2; row < dataGridView1.Rows.Count; row++)
                    {
                        SetText(columnInfo.MacroName, row, columnIndex);    // the devices' buttons, as AddAuditorium labels them
                    }
                }
            }
            else
            {
                DataGridViewColumn column;

                if (String.IsNullOrEmpty(columnInfo.MacroName))
                {
                    column = new DataGridViewTextBoxColumn();
                }
                else
                {
                    column = new DataGridViewButtonColumn();
                }
                column.Name = columnInfo.HeaderText.ToLower();
                column.HeaderText = columnInfo.HeaderText;
                columnIndex = dataGridView1.Columns.Add(column);

                if (column.CellTemplate.GetType() == typeof(DataGridViewButtonCell))
                {
                    ((DataGridViewButtonCell)column.CellTemplate).Style.BackColor = columnInfo.Color;
                    ((DataGridViewButtonCell)column.CellTemplate).Style.ForeColor = columnInfo.Color;
                }
                column.Tag = columnInfo;
            }

            // "Audio_Level" puts "Audio" in header row 0 and "Level" in row 1, and columns with
            // equal row-0 text are later merged. Text with no '_' leaves row 0 empty and puts the
            // whole text in row 1. A third or later part is dropped.
            String[] parts = text.Split('_');
            if (parts.Length == 1)
            {
                SetCell(0, columnIndex, new HMergedCell());
                HMergedCell cell = (HMergedCell)dataGridView1.Rows[0].Cells[columnIndex];
                cell.Value = "";
                SetText(text, 1, columnIndex);
            }
            else
            {
                SetCell(0, columnIndex, new HMergedCell());
                HMergedCell cell = (HMergedCell)dataGridView1.Rows[0].Cells[columnIndex];
                cell.Value = parts[0];
                SetText(parts[0], 0, columnIndex);
                SetText(parts[1], 1, columnIndex);
            }

            return columnIndex;
        }

        /// <summary>
        /// Creates the frozen Name column and the two header rows that every later index relies on:
        /// rows 0 and 1 are headers, and devices start at row 2. The header rows are dark gray with
        /// white text, since the grid's own column headers are hidden.
        /// </summary>
        private void BuildGrid()
        {
            ColumnInfo ci = new ColumnInfo("Name");

            int column = this.dataGridView1.Columns.Add("Name", "Name");

            this.dataGridView1.Columns[column].Tag = ci;
            this.dataGridView1.Columns[column].Frozen = true;

            dataGridView1.Rows.Add(2);

            DataGridViewRow r1 = dataGridView1.Rows[0];
            r1.DefaultCellStyle = new DataGridViewCellStyle();
            r1.DefaultCellStyle.BackColor = ColorTranslator.FromHtml("#404040");
            r1.DefaultCellStyle.ForeColor = Color.White;


            DataGridViewRow r2 = dataGridView1.Rows[1];
            r2.DefaultCellStyle = new DataGridViewCellStyle();
            r2.DefaultCellStyle.BackColor = ColorTranslator.FromHtml("#404040");
            r2.DefaultCellStyle.ForeColor = Color.White;
            r2.Frozen = true;
            SetText("Name", 1, 0);
        }

        /// <summary>
        /// Writes text into a cell and widens the column's recorded width when needed. Device cells
        /// in text columns (row &gt;= 2, col &gt; 0) become FlashUpdateCells tied to their
        /// ColumnInfo. Header cells that are not merged cells become plain text cells. Indexes past
        /// the grid end are ignored.
        /// </summary>
        private void SetText(String text, int row, int col)
        {
            if( row >= dataGridView1.Rows.Count )
                return;

            if( col >= dataGridView1.Columns.Count)
                return;

            Graphics g = this.dataGridView1.CreateGraphics();
            FileLogger.Debug("text", text + " [" + row + ", " + col + "]  " + this.dataGridView1.Columns[col].CellType.GetType());

            SizeF ts = g.MeasureString(text, this.dataGridView1.DefaultCellStyle.Font);
            g.Dispose();
            // The recorded width is the text width plus 40 pixels of room. It only ever grows, and
            // every growth triggers a full relayout.
            double width = ts.Width + 40;

            if (row >= 2 && col > 0 && this.dataGridView1.Columns[col].GetType() == typeof(DataGridViewTextBoxColumn))
            {
                if (!(dataGridView1.Rows[row].Cells[col] is FlashUpdateCell))
                {
                    SetCell(row, col, new FlashUpdateCell());
                }
                FlashUpdateCell fuc = (FlashUpdateCell)dataGridView1.Rows[row].Cells[col];
                // Guards the Miscellaneous column, which has no entry in _columns. Its flash cells
                // keep no ColumnInfo.
                if (col - 1 < this._columns.Count)
                {
                    fuc.ColumnInfo = this._columns[col - 1];
                }
                fuc.Value = text;
            }
            else
            {
                if (row < 2 && !(dataGridView1.Rows[row].Cells[col] is HMergedCell))
                {
                    SetCell(row, col, new DataGridViewTextBoxCell());
                }
                dataGridView1.Rows[row].Cells[col].Value = text;
            }

            ColumnInfo ci = (ColumnInfo)dataGridView1.Columns[col].Tag;
            if ( width > ci.Width )
            {
                ci.Width = width;
                CalculateColumnSizes();
            }
            FileLogger.Debug("text", text + " [" + row + ", " + col + "]  " + this.dataGridView1.Rows[row].Cells[col].GetType());
        }

        // Windows replaces the cell; Mono inserts it before the old one, which is removed here
        private void SetCell(int row, int col, DataGridViewCell cell)
        {
            DataGridViewCellCollection cells = dataGridView1.Rows[row].Cells;
            cells[col] = cell;
            // The cell count exceeds the column count only when the assignment added a cell
            // instead of replacing one, and the leftover old cell then sits just after col.
            if (cells.Count > dataGridView1.Columns.Count)
                cells.RemoveAt(col + 1);
        }

        /// <summary>
        /// Shares the grid width, less 20 pixels, among the columns in proportion to each column's
        /// recorded width plus 10, but never gives a column less than its recorded width. For
        /// example, recorded widths 90 and 190 give weights 100 and 200 out of 300, so a 620-pixel
        /// grid gets 200 and 400. Every column's Tag must hold a ColumnInfo.
        /// </summary>
        private void CalculateColumnSizes()
        {
            double totalWidth = 0;
            for (int i = 0; i < dataGridView1.Columns.Count; i++)
            {
                ColumnInfo ci = (ColumnInfo)dataGridView1.Columns[i].Tag;
                totalWidth += ci.Width + 10;
            }

            for (int i = 0; i < dataGridView1.Columns.Count; i++)
            {
                ColumnInfo ci = (ColumnInfo)dataGridView1.Columns[i].Tag;
                double percent = (ci.Width + 10) / totalWidth;

                int width = (int)Math.Max((dataGridView1.Width - 20) * percent, ci.Width);

                dataGridView1.Columns[i].Width = width;
            }

            if (IsHandleCreated)    // under Mono the form is auto-scaled before its handle exists
            this.BeginInvoke((MethodInvoker)delegate
            {
                dataGridView1.Refresh();
            });
        }


        /// <summary>
        /// Refits column widths to the new grid width.
        /// </summary>
        private void dataGridView1_Resize(object sender, EventArgs e)
        {
            CalculateColumnSizes();
        }

        /// <summary>
        /// Builds and shows a modal prompt with one text box. The text box value is copied back
        /// into value whether OK or Cancel is chosen, so callers must check the returned result.
        /// The dialog is at least 300 pixels wide, or wider if the prompt label needs it.
        /// </summary>
        public static DialogResult InputBox(string title, string promptText, ref string value)
        {
            Form form = new Form();
            Label label = new Label();
            TextBox textBox = new TextBox();
            Button buttonOk = new Button();
            Button buttonCancel = new Button();

            form.Text = title;
            label.Text = promptText;
            textBox.Text = value;

            buttonOk.Text = "OK";
            buttonCancel.Text = "Cancel";
            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.DialogResult = DialogResult.Cancel;

            label.SetBounds(9, 20, 372, 13);
            textBox.SetBounds(12, 36, 372, 20);
            buttonOk.SetBounds(228, 72, 75, 23);
            buttonCancel.SetBounds(309, 72, 75, 23);

            label.AutoSize = true;
            textBox.Anchor |= AnchorStyles.Right;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            form.ClientSize = new Size(396, 107);
            form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
            form.ClientSize = new Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;

            DialogResult dialogResult = form.ShowDialog();
            value = textBox.Text;
            return dialogResult;
        }

        /// <summary>
        /// Right-click opens a context menu. On a column that needs acknowledgement it offers
        /// "Acknowledge"; on the Name cell of a connected device it lists that device's visible
        /// macros. A left click on the header rows clears the selection, which also empties the log
        /// pane on mouse-up.
        /// </summary>
        private void dataGridView1_MouseClick(object sender, MouseEventArgs e)
        {
            DataGridView.HitTestInfo hits = dataGridView1.HitTest(e.X, e.Y);

            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // The bound keeps the lookup inside _columns, so the Name column (0) and
                // Miscellaneous never offer acknowledgement.
                if( hits.ColumnIndex > 0 && hits.ColumnIndex <= _columns.Count && _columns[hits.ColumnIndex - 1].AcknowledgementRequired )
                {
                    this.contextMenuStrip2.Items.Clear();
                    ToolStripMenuItem tsmi = new ToolStripMenuItem("Acknowledge");
                    // The hit-test info is stored in the menu item, so acknowledgement_Click can
                    // find the cell that was clicked.
                    tsmi.Tag = hits;
                    tsmi.Click += acknowledgement_Click;
                    this.contextMenuStrip2.Items.Add(tsmi);

                    Point p1 = this.PointToScreen(new Point(e.X, e.Y));
                    this.contextMenuStrip2.Show(p1.X, p1.Y);
                }

                if (hits.RowIndex < 2)
                    return;

                start = DateTime.Now;
                dataGridView1.Rows[hits.RowIndex].Selected = true;
                // Gray rows are disconnected devices with no entry in _jniorInfoBySerialNumber.
                // Returning here avoids the dictionary lookup below.
                if (dataGridView1.Rows[hits.RowIndex].DefaultCellStyle.ForeColor == Color.LightGray)
                    return;

                String serialNumber = (String)dataGridView1.Rows[hits.RowIndex].Tag;
                JniorInfo ji = _jniorInfoBySerialNumber[serialNumber];

                if (hits.ColumnIndex == 0)
                {
                    ToolStripMenuItem tsmi;
                    this.contextMenuStrip2.Items.Clear();
                    // The device name heads the menu as a disabled item, and the "-" text adds a
                    // separator below it.
                    this.contextMenuStrip2.Items.Add((String)dataGridView1.Rows[hits.RowIndex].Cells[0].Value);
                    this.contextMenuStrip2.Items[0].Enabled = false;
                    this.contextMenuStrip2.Items.Add("-");
                    foreach (String name in ji.MacroNames)
                    {
                        if (_macros.ContainsKey(name))
                        {
                            MacroInfo mi = _macros[name];

                            if (!_macros.ContainsKey(name) || mi.Visible )
                            {
                                tsmi = new ToolStripMenuItem(name);
                                tsmi.Tag = ji;
                                tsmi.Click += tsmi_Click;
                                this.contextMenuStrip2.Items.Add(tsmi);
                            }
                        }
                    }

                    Point p1 = this.PointToScreen(new Point(e.X, e.Y));
                    this.contextMenuStrip2.Show(p1.X, p1.Y);
                }

            }
            else
            {
                if( hits.RowIndex < 2 )
                {
                    foreach (DataGridViewRow r in dataGridView1.Rows)
                    {
                        r.Selected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Expire is called only on flash-update cells. Button and header cells are left untouched.
        /// </summary>
        private void acknowledgement_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
            DataGridView.HitTestInfo hits = (DataGridView.HitTestInfo)tsmi.Tag;

            if (dataGridView1.Rows[hits.RowIndex].Cells[hits.ColumnIndex] is FlashUpdateCell)
            {
                FlashUpdateCell fuc = (FlashUpdateCell)dataGridView1.Rows[hits.RowIndex].Cells[hits.ColumnIndex];
                fuc.Expire();
            }
        }

        /// <summary>
        /// Runs the macro whose name is the menu item's text on the device stored in its Tag, but
        /// only after the user answers Yes.
        /// </summary>
        void tsmi_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
            DialogResult result = MessageBox.Show( this, "Are you sure you want to execute the following macro?\r\n\r\n" + tsmi.Text, "Confirm macro execution", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                JniorInfo ji = (JniorInfo)tsmi.Tag;
                String to = ji.SerialNumber;
                _webSocketClient.sendFrame(_webSocketClient.BuildJson(to, "run_macro", tsmi.Text).ToString());
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FileLogger.Info(null, "Exit Menu Item Selected");
            Close();
        }

        /// <summary>
        /// Move Up needs a selected row below the first device row (index 2). Move Down needs a row
        /// that is not the last one.
        /// </summary>
        private void jniorsToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            moveUpToolStripMenuItem.Enabled = dataGridView1.SelectedRows.Count == 1 && dataGridView1.SelectedRows[0].Index > 2;
            moveDownToolStripMenuItem.Enabled = dataGridView1.SelectedRows.Count == 1 && dataGridView1.SelectedRows[0].Index + 1 < dataGridView1.Rows.Count;
        }

        /// <summary>
        /// Reloads the log pane for the selected device. It shows the device info in bold, with '|'
        /// padded by spaces, then a blank line, then the lines of its log file from the last hour
        /// via InsertLineInLogWindow. The pane's Tag records the serial shown, which tells the
        /// update handler whether a full reload is needed.
        /// </summary>
        private void ShowLogForSelectedRow()
        {
            SendMessage(richTextBox1.Handle, WM_SETREDRAW, new IntPtr(0), IntPtr.Zero);
            lock (richTextBox1)
            {
                if (dataGridView1.SelectedRows.Count == 0)
                {
                    richTextBox1.Clear();
                    richTextBox1.Tag = null;
                    return;
                }

                if (dataGridView1.SelectedRows[0].Tag == null)
                    return;

                String serialNumber = (String)dataGridView1.SelectedRows[0].Tag;

                richTextBox1.Clear();
                richTextBox1.SelectionFont = new Font(richTextBox1.Font, FontStyle.Bold);
                if (!_jniorInfoBySerialNumber.ContainsKey(serialNumber))
                    return;

                JniorInfo ji = _jniorInfoBySerialNumber[serialNumber];
                richTextBox1.SelectedText = ji.Info.Replace("|", "  |  ");


                int pos = richTextBox1.Text.Length;
                richTextBox1.SelectionStart = pos;
                richTextBox1.SelectionLength = 0;
                richTextBox1.SelectedText = "\r\n\r\n";
                richTextBox1.SelectionFont = new Font(richTextBox1.Font, FontStyle.Regular);

                String strFile = GetDeviceLogPath(serialNumber);
                if (strFile != null && File.Exists(strFile))
                {
                    lock (this)
                    {
                        using (FileStream fs = new System.IO.FileStream(strFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
                        {
                            using (StreamReader sr = new StreamReader(fs))
                            {
                                String line;

                                while ((line = sr.ReadLine()) != null)
                                {
                                    // Each log line is "timestamp, message" as the update handler
                                    // writes it. A line that fails to parse is logged and skipped,
                                    // without stopping the reload.
                                    if (line.Equals(""))
                                        continue;

                                    String[] parts = line.Split(',');
                                    try
                                    {
                                        DateTime datetime = DateTime.Parse(parts[0].Trim(), System.Threading.Thread.CurrentThread.CurrentCulture);
                                        InsertLineInLogWindow( datetime, parts[1].Trim() );
                                    }
                                    catch (Exception ex)
                                    {
                                        String message = String.Format("Exception: {0} \n\nStack: {1}", ex.Message, ex.StackTrace);
                                        FileLogger.Error(null, message);
                                    }
                                }
                            }
                        }
                    }
                    richTextBox1.Tag = serialNumber;
                }
            }
            SendMessage(richTextBox1.Handle, WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
            richTextBox1.Refresh();                       
        }

        /// <summary>
        /// Builds the log file path "&lt;serial&gt;.txt" in the logs directory, or in the current
        /// directory when none is set. It returns null when the resolved path falls outside that
        /// directory, for example when the serial holds "..\" parts.
        /// </summary>
        private static String GetDeviceLogPath(String serialNumber)
        {
            String baseDir = String.IsNullOrEmpty(Constants.LOGS_DIRECTORY)
                ? Directory.GetCurrentDirectory()
                : Path.GetFullPath(Constants.LOGS_DIRECTORY);
            String filePath = Path.GetFullPath(Path.Combine(baseDir, serialNumber + ".txt"));
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            if (!filePath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                return null;
            return filePath;
        }

        /// <summary>
        /// Adds a log entry at the start of the third line, just under the info line and the blank
        /// line, so the newest entry comes first. Entries older than one hour are dropped. When the
        /// new entry is at least 5 minutes later than the entry currently on top, a blank line is
        /// inserted first: for example, 10:12 after 10:05 gets a gap, but 10:08 does not.
        /// </summary>
        private void InsertLineInLogWindow( DateTime datetime, String s )
        {
            if (datetime > DateTime.Now.AddHours(-1))
            {
                int pos = richTextBox1.GetFirstCharIndexFromLine(2);
                if (richTextBox1.Text.Length > pos)
                {
                    // The time of the top entry is the text from the start of the third line up to
                    // the first ": " in the box. An entry is written as its timestamp followed by
                    // ":   ".
                    String lastTimeText = richTextBox1.Text.Substring(pos, richTextBox1.Text.IndexOf(": ") - pos);
                    try
                    {
                        DateTime lastTime = DateTime.Parse(lastTimeText, System.Threading.Thread.CurrentThread.CurrentCulture);
                        if (datetime.Subtract(lastTime).TotalMinutes >= 5)
                        {
                            richTextBox1.Select(pos, 0);
                            richTextBox1.SelectedText = "\r\n";
                        }
                    }
                    catch (Exception ex)
                    {
                        String message = String.Format("Exception: {0} \n\nStack: {1}", ex.Message, ex.StackTrace);
                        FileLogger.Error(null, message);
                    }
                }

                richTextBox1.Select(pos, 0);
                richTextBox1.SelectedText = datetime.ToString() + ":   " + s + "\r\n";
            }
        }

        /// <summary>
        /// Starts a row drag once the pointer, with the left button held, leaves the rectangle of
        /// the row it went down on. DoDragDrop blocks until the drop ends.
        /// </summary>
        private void dataGridView1_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // If the mouse moves outside the rectangle, start the drag.
                if (dragBoxFromMouseDown != Rectangle.Empty &&
                    !dragBoxFromMouseDown.Contains(e.X, e.Y))
                {
                    // Proceed with the drag and drop, passing in the row.
                    dataGridView1.DoDragDrop(
                          dataGridView1.Rows[rowIndexFromMouseDown],
                          DragDropEffects.Move);
                }
            }
        }

        private void dataGridView1_MouseDown(object sender, MouseEventArgs e)
        {
            // Get the index of the item the mouse is below.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                rowIndexFromMouseDown = dataGridView1.HitTest(e.X, e.Y).RowIndex;
                if (rowIndexFromMouseDown != -1)
                {
                    // The drag starts once the mouse leaves the row it went down on.
                    dragBoxFromMouseDown = dataGridView1.GetRowDisplayRectangle(rowIndexFromMouseDown, true);
                }
                else
                    // Reset the rectangle if the mouse is not over a row.
                    dragBoxFromMouseDown = Rectangle.Empty;
            }
        }

        /// <summary>
        /// Repaints on every move so the Paint handler redraws the drop marker above the row now
        /// under the pointer.
        /// </summary>
        private void dataGridView1_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
            this.Refresh();
        }

        /// <summary>
        /// Moves a dragged device row to where it was dropped, updates _deviceOrder to match, sends
        /// the new order to the server as a "save_order" message with a comma-separated list of
        /// serials, and saves settings. Drops onto or from the two header rows are ignored.
        /// </summary>
        private void dataGridView1_DragDrop(object sender, DragEventArgs e)
        {
            Point clientPoint = dataGridView1.PointToClient(new Point(e.X, e.Y));
            rowIndexOfItemUnderMouseToDrop = dataGridView1.HitTest(clientPoint.X, clientPoint.Y).RowIndex;

            // If the drag operation was a move then remove and insert the row.
            if (rowIndexOfItemUnderMouseToDrop >= 2 && rowIndexFromMouseDown >= 2 && e.Effect == DragDropEffects.Move)
            {
                DataGridViewRow rowToMove = e.Data.GetData(typeof(DataGridViewRow)) as DataGridViewRow;
                // Removing the source row first shifts later rows up by one, so a downward target
                // drops by one. For example, moving row 3 onto row 6 ends at index 5.
                if (rowIndexOfItemUnderMouseToDrop > rowIndexFromMouseDown)
                    rowIndexOfItemUnderMouseToDrop--;

                if (rowIndexOfItemUnderMouseToDrop != rowIndexFromMouseDown)
                {
                    dataGridView1.Rows.RemoveAt(rowIndexFromMouseDown);
                    dataGridView1.Rows.Insert(rowIndexOfItemUnderMouseToDrop, rowToMove);

                    String serialNumber = (String)rowToMove.Tag;
                    _deviceOrder.Remove(serialNumber);
                    // Grid row r holds saved position r - 2, so the serial is placed at the same
                    // offset in the saved order.
                    _deviceOrder.Insert(rowIndexOfItemUnderMouseToDrop - 2, serialNumber);

                    String devices = "";
                    for (int i = 2; i < dataGridView1.Rows.Count; i++)
                    {
                        DataGridViewRow row = dataGridView1.Rows[i];
                        if (devices.Length > 0) devices += ",";
                        devices += row.Tag;
                    }
                    if (devices.Length > 0)
                    {
                        _webSocketClient.sendFrame(_webSocketClient.BuildJson("", "save_order", devices).ToString());
                    }
                }
            }
            dragBoxFromMouseDown = Rectangle.Empty;
            this.Refresh();

            // Settings are saved after every drop, even when nothing moved.
            SaveSettings();
        }

        /// <summary>
        /// Each mouse release loads the log of the row now selected, which covers both clicks and
        /// the end of a drag.
        /// </summary>
        private void dataGridView1_MouseUp(object sender, MouseEventArgs e)
        {
            ShowLogForSelectedRow();

            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // Reset the drag rectangle when the mouse button is raised.
                dragBoxFromMouseDown = Rectangle.Empty;
                this.Refresh();
            }
        }

        /// <summary>
        /// Paints two overlays on the grid. While a connection-loss message is set, it is drawn in
        /// large red text centered across the grid at half its height. While a drag is pending, a
        /// 2-pixel black bar marks the top edge of the row under the cursor as the drop place.
        /// </summary>
        private void dataGridView1_Paint(object sender, PaintEventArgs e)
        {
            if (_connectionInfo != null)
            {
                using (Font font = new Font("Arial", 72))
                {
                    SizeF sf = e.Graphics.MeasureString(_connectionInfo, font);
                    e.Graphics.DrawString(_connectionInfo, font, Brushes.Red, (dataGridView1.Width - sf.Width) / 2, dataGridView1.Height / 2);
                }
            }

            if (dragBoxFromMouseDown != Rectangle.Empty)
            {
                Point p1 = dataGridView1.PointToClient(Cursor.Position);
                int idx = dataGridView1.HitTest(p1.X, p1.Y).RowIndex;

                if (idx != -1)
                {
                    Rectangle r1 = dataGridView1.GetRowDisplayRectangle(idx, false);
                    e.Graphics.FillRectangle(Brushes.Black, 0, r1.Y - 1, r1.Width, 2);
                }
            }
        }

        private void dataGridView1_DragLeave(object sender, EventArgs e)
        {
            dragBoxFromMouseDown = Rectangle.Empty;
            dataGridView1.Refresh();
        }

        /// <summary>
        /// DragLeave clears the rectangle, so entering again restores it from the row the drag
        /// began on and brings back the drop marker.
        /// </summary>
        private void dataGridView1_DragEnter(object sender, DragEventArgs e)
        {
            dragBoxFromMouseDown = dataGridView1.GetRowDisplayRectangle(rowIndexFromMouseDown, true);
            dataGridView1.Refresh();
        }

        /// <summary>
        /// Shows every known macro with its current visibility. On OK, the shared dictionary is
        /// replaced by the dialog's items, each item's Visible flag is taken from its Checked
        /// state, and settings are saved. The right-click macro menu lists only visible macros.
        /// </summary>
        private void selectVisibleMacrosToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MacroInfo[] macroInfo = new MacroInfo[_macros.Count];
            _macros.Values.CopyTo(macroInfo, 0);

            dlgFilterMacros dlg = new dlgFilterMacros();
            foreach (MacroInfo mi in macroInfo)
            {
                dlg.AddItem(mi, mi.Visible);
            }
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                _macros = new Dictionary<string, MacroInfo>();
                foreach (MacroInfo mi in dlg.GetItems())
                {
                    Console.WriteLine("Adding " + mi.MacroName);
                    mi.Visible = mi.Checked;
                    _macros.Add(mi.MacroName, mi);
                }
                SaveSettings();
            }
        }

        /// <summary>
        /// Returns the current connection if it is still open; otherwise it opens a new one. It
        /// connects by TCP to port 80 of the host, sends a websocket upgrade request, then polls
        /// every 100 ms for up to 15 seconds until any reply bytes arrive. The reply is not parsed.
        /// On failure it closes the sockets and returns null, and the thread's loop retries later.
        /// </summary>
        private WebSocketConnection GetWebSocketConnection()
        {
            TcpClient client = null;
            try
            {
                if (_webSocketClient == null || _webSocketClient.Connected == false)
                {
                    _logWebSocketError = true;
                    FileLogger.Info("WebSocket", "Connect to websocket server at " + _host);
                    client = new TcpClient();
                    // The 1000 ms send timeout makes a write to an unresponsive host fail instead
                    // of blocking the thread.
                    client.Client.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 1000);
                    client.Connect(_host, 80);

                    String init =
    "GET /?app=5012 HTTP/1.1\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nHost: " + _host + "\r\nOrigin: null\r\nPragma: no-cache\r\nCache-Control: no-cache\r\nSec-WebSocket-Key: En5VdhXZ0HQWrl3GIgIZLw==\r\nSec-WebSocket-Version: 13\r\nSec-WebSocket-Extensions: x-webkit-deflate-frame\r\n\r\n";

                    FileLogger.Info("WebSocket", "Send the web socket headers");
                    // Send the message
                    client.GetStream().Write(Encoding.ASCII.GetBytes(init), 0, init.Length);

                    DateTime timeout = DateTime.Now.AddSeconds(15);

                    FileLogger.Info("WebSocket", "Loop until data has been received from the server");
                    while (client.Available == 0)
                    {
                        if (DateTime.Now > timeout)
                            throw new Exception("Failed to establish web socket connection in a reasonable amount of time: waiting for server response");

                        Thread.Sleep(100);
                    }

                    FileLogger.Info("WebSocket", "WebSocket Connected");
                    _webSocketClient = new WebSocketConnection(client);
                    // Handlers are attached before start() so that no message or disconnect event
                    // is missed.
                    _webSocketClient.OnMessage += (new WebSocketServer.MessageReceivedHandler(wsc_OnMessage));
                    _webSocketClient.OnDisconnect += _webSocketClient_OnDisconnect;
                    _webSocketClient.start();
                    // Clears the "Connection Lost" overlay that the Paint handler draws.
                    _connectionInfo = null;
               }
            }
            catch (Exception e)
            {
                if (_logWebSocketError)
                {
                    String message = String.Format("Exception: {0} \n\nStack: {1}", e.Message, e.StackTrace);
                    FileLogger.Error("WebSocket", message);
                    _logWebSocketError = false;
                }

                if (_webSocketClient != null)
                {
                    _webSocketClient.Close();
                }
                if (client != null)
                {
                    client.Close();     // the new connection that failed
                }

                return null;
            }
            FileLogger.Info("WebSocket", "return web socket client " + _webSocketClient);
            return _webSocketClient;
        }

        /// <summary>
        /// Shows "Connection Lost" over the grid, wakes the connection thread from its 30-second
        /// wait so it notices at once, and drops the client so the next pass opens a new one.
        /// </summary>
        void _webSocketClient_OnDisconnect(object sender, EventArgs e)
        {
            FileLogger.Warn(null, "Disconnected from the web socket server");
            _connectionInfo = "Connection Lost";

            if (_webSocketClient != null)
            {
                lock (_webSocketClient)
                {
                    Monitor.PulseAll(_webSocketClient);
                }
            }
            _webSocketClient = null;
        }

        /// <summary>
        /// Handles each JSON message {"command", "source", "value"} from the server. "id" stores
        /// the session id and asks for the client list. "connect" and "disconnected" add or gray
        /// out device rows. "update" and "status" log and display status lines. "macro_names"
        /// replaces a device's macro list. Grid changes go through Invoke or BeginInvoke, and any
        /// failure is logged and rethrown.
        /// </summary>
        private void wsc_OnMessage(Object sender, WebSocketServer.MessageReceivedArgs args)
        {
            try
            {
                WebSocketConnection wsc = (WebSocketConnection)sender;

                String reply = args.GetMessage();
                FileLogger.Debug(null, "--> RECV: " + reply);

                JObject jsonObj;

                try
                {
                    jsonObj = (JObject)JsonConvert.DeserializeObject(reply);
                }
                catch (Exception ex)
                {
                    FileLogger.Error(null, reply);
                    throw ex;
                }
                String command = (String)jsonObj["command"];
                String value = (String)jsonObj["value"];
                String serialNumber = (String)jsonObj["source"];
                // Stays null for messages from a device that is not connected, so later branches
                // must check it.
                JniorInfo ji = null;

                if (!String.IsNullOrEmpty(serialNumber))
                {
                    if (_jniorInfoBySerialNumber.ContainsKey(serialNumber))
                    {
                        ji = _jniorInfoBySerialNumber[serialNumber];
                    }
                }

                if (command.Equals("id", StringComparison.CurrentCultureIgnoreCase))
                {
                    wsc.SessionId = value.ToUpper();
                    FileLogger.Info(null, "Websocket connection established.  Id: " + wsc.SessionId);

                    this.Invoke((MethodInvoker)delegate
                    {
                        statusSessionId.Text = "Session Id: " + wsc.SessionId;
                    });

                    // Asks the server for its client list. Devices that are already connected are
                    // expected to arrive as "connect" messages.
                    wsc.sendFrame(wsc.BuildJson("", "get_clients", "").ToString());
                }
                else if (command.Equals("connect", StringComparison.CurrentCultureIgnoreCase))
                {
                    // {"command":"connect","source":"001C2D04B095","value":"10.0.0.49;"}
                    if (String.IsNullOrEmpty(value))
                        return;

                    // The value is the device's address text, stored as the host name. A device
                    // that is already known keeps its first entry, and this new object is used
                    // only for the row below.
                    ji = new JniorInfo(serialNumber, value);
                    if (!_jniorInfoBySerialNumber.ContainsKey(serialNumber))
                    {
                        _jniorInfoBySerialNumber.Add(serialNumber, ji);
                    }

                    this.Invoke((MethodInvoker)delegate
                    {
                        AddAuditorium(ji.SerialNumber, ji.HostName);

                        int row = GetRowBySerialNumber(serialNumber);
                        if (row != -1)
                        {
                            dataGridView1.Rows[row].DefaultCellStyle = new DataGridViewCellStyle();
                            dataGridView1.Rows[row].DefaultCellStyle.ForeColor = Color.Black;
                            SetText("Connected", row, GetColumnByName("Status").Index);
                        }
                    });
                    // Saved on every connect, so the saved order now includes any newly appended
                    // device.
                    SaveSettings();
                }
                else if (command.Equals("disconnected", StringComparison.CurrentCultureIgnoreCase))
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        int row = GetRowBySerialNumber(serialNumber);

                        if (row != -1)
                        {
                            dataGridView1.Rows[row].DefaultCellStyle = new DataGridViewCellStyle();
                            dataGridView1.Rows[row].DefaultCellStyle.ForeColor = Color.LightGray;
                            // Every cell except the name is cleared, so stale status and button
                            // labels are not shown for the offline device.
                            for(int i = 1; i < dataGridView1.Columns.Count; i++)
                            {
                                dataGridView1.Rows[row].Cells[i].Value = "";
                            }
                        }
                    });

                    if (_jniorInfoBySerialNumber.ContainsKey(serialNumber))
                    {
                        _jniorInfoBySerialNumber.Remove(serialNumber);
                    }
                }
                else if (command.Equals("update", StringComparison.CurrentCultureIgnoreCase) ||
                         command.Equals("status", StringComparison.CurrentCultureIgnoreCase))
                {
                    // 001C2D048227{"command":"update", "source":"001C2D048227", "value":"Issue: power_supply_status.1.1.Status = bad¶\nIssue: power_supply_status.1.2.Status = bad"}
                    // {"command":"status", "source":"",    "value":"1.3->1.4=Online\n1.4->Online\n1.5=Online;1.6-<1.7=AUX Bypass"}
                    value = (String)jsonObj["value"];
                    // Several status lines come in one value, separated by ';'. Each is logged on
                    // its own, and lines of the form "key = value" also update the grid.
                    String[] lines = value.Split(new char[] {';'});

                    foreach (String line in lines)
                    {
                        MESSAGE_STRUCT ms = new MESSAGE_STRUCT();
                        ms.Timestamp = DateTime.Now;
                        ms.Message = line;

                        // save the message to the device's log file
                        try
                        {
                            // Takes the same lock as SaveSettings and the log reader. Write
                            // failures are swallowed so that a bad log file does not stop the grid
                            // update.
                            lock (this)
                            {
                                String filePath = GetDeviceLogPath(serialNumber);
                                if (filePath != null)
                                {
                                    using (FileStream fs = new System.IO.FileStream(filePath, FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.None))
                                    {
                                        using (StreamWriter sw = new System.IO.StreamWriter(fs))
                                        {
                                            sw.WriteLine(ms.Timestamp.ToString() + ", " + ms.Message);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        if( ms.Message.Contains("=") )
                        {
                            // The text before the first '=' names the column and the trimmed text
                            // after it becomes the cell value. For example, "Projector = Online"
                            // puts "Online" in the "projector" column, or in Miscellaneous if no
                            // such column exists.
                            String columnName = ms.Message.Substring(0, ms.Message.IndexOf('=')).Trim();
                            DataGridViewColumn column = GetColumnByName(columnName);
                            int row = GetRowBySerialNumber(serialNumber);
                            // Column and row are looked up here on the socket thread and used
                            // later on the UI thread. A row that has vanished in between shows up
                            // as -1 and is skipped.
                            this.BeginInvoke((MethodInvoker)delegate
                            {
                                if( this.dataGridView1.SelectedRows.Count > 0 )
                                {
                                    lock (richTextBox1)
                                    {
                                        // With no log shown yet, the whole file, which already
                                        // includes this line, is loaded. Otherwise only this line
                                        // is added, and only if it belongs to the selected row.
                                        if (richTextBox1.Tag == null)
                                        {
                                            ShowLogForSelectedRow();
                                        }
                                        else
                                        {
                                            if (row == dataGridView1.SelectedRows[0].Index)
                                            {
                                                InsertLineInLogWindow(ms.Timestamp, ms.Message);
                                            }
                                        }
                                    }
                                }

                                // Status from a device that is not connected can still reach the
                                // log pane, but it never changes the grid.
                                if (ji == null)
                                    return;

                                if (row != -1)
                                {
                                    // 001C2D03C9B6, Issue: stream_configuration.1.1 = not configured
                                    dataGridView1.Rows[row].Cells[0].ToolTipText = serialNumber + "  " + ji.HostName;
                                    SetText(ji.HostName, row, 0);

                                    SetText(ms.Message.Substring(ms.Message.IndexOf('=') + 1).Trim(), row, column.Index);
                                }
                            });
                        }
                    }
                }
                else if (command.Equals( "macro_names", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (ji == null)
                        return;

                    try
                    {
                        String macroNames = (String)jsonObj["value"];
                        if (macroNames != null)
                        {
                            // The device's list is replaced, not merged. Each name is also
                            // registered in the shared dictionary, if it is new, and marked Used.
                            ji.MacroNames.Clear();
                            String[] commands = macroNames.Split(',');
                            for (int i = 0; i < commands.Length; i++)
                            {
                                String name = commands[i];

                                try
                                {
                                    ji.MacroNames.Add(name.Trim());
                                    if (!MainDlg._macros.ContainsKey(name.Trim()))
                                    {
                                        MainDlg._macros.Add(name.Trim(), new MacroInfo(name.Trim()));
                                    }
                                    MainDlg._macros[name.Trim()].Used = true;
                                }
                                catch (Exception ex)
                                {
                                    String message = String.Format("Exception: {0} \n\nStack: {1}", ex.Message, ex.StackTrace);
                                    FileLogger.Error(null, message);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        String message = String.Format("Exception: {0} \n\nStack: {1}", ex.Message, ex.StackTrace);
                        FileLogger.Error(null, message);
                    }
                }
            }
            catch (Exception ex)
            {
                String message = String.Format("Exception: {0} \n\nStack: {1}", ex.Message, ex.StackTrace);
                FileLogger.Error(null, message);
                throw ex;
            }
        }

        /// <summary>
        /// Stores a new host in the field and the registry when the dialog returns OK. The
        /// connection thread notices the change, closes its socket and reconnects to the new host.
        /// </summary>
        private void setCinemaManagerHostToolStripMenuItem_Click(object sender, EventArgs e)
        {
            String host = _host;
            DialogResult dr = InputBox("Enter IP Address", "Enter IP Address of the Host JNIOR 410", ref host);

            if (dr == DialogResult.OK)
            {
                _host = host;
                Registry.SetValue(MainDlg.CINEMA_MANAGER_KEY, "Host", _host);
            }
        }

        private void connectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GetWebSocketConnection();
        }

        /// <summary>
        /// Updates the status bar to show the connection state. On a disconnect it also removes
        /// every device row, leaving the two header rows, and the rows are rebuilt as "connect"
        /// messages arrive after reconnecting. Runs on the connection thread, so UI changes go
        /// through Invoke.
        /// </summary>
        private void ConnectedToWebSocketServer(bool connected)
        {
            if (connected)
            {
                FileLogger.Info(null, "Connected to the web socket server: " + _webSocketClient.Host);
                this.Invoke((MethodInvoker)delegate
                {
                    toolStripConnectionStatus.Text = "Connected";
                    toolStripConnectionStatus.ForeColor = Color.Green;
                    dataGridView1.Invalidate();
                });

            }
            else
            {
                this.Invoke((MethodInvoker)delegate
                {
                    toolStripConnectionStatus.Text = "Not Connected";
                    toolStripConnectionStatus.ForeColor = Color.DarkGray;
                    statusSessionId.Text = "Session Id:";

                    while (dataGridView1.Rows.Count > 2)
                    {
                        dataGridView1.Rows.RemoveAt(2);
                        statusConnectionCount.Text = "Connection Count: " + (dataGridView1.Rows.Count - 2);
                    }

                    dataGridView1.Invalidate();
                });
            }
        }

        /// <summary>
        /// Runs forever on the background thread started when the form is shown. Each pass marks
        /// the state "Connecting", connects, then every 30 seconds, or sooner when the disconnect
        /// handler wakes it, sends an empty frame to keep the link alive. It leaves the inner loop
        /// when the connection drops, a send fails or the configured host changes, then shows "Not
        /// Connected" and waits 10 seconds before retrying.
        /// </summary>
        private void WebSocketConnectionThreadProc()
        {
            while (true)
            {
                try
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        toolStripConnectionStatus.Text = "Connecting";
                        toolStripConnectionStatus.ForeColor = Color.DarkGray;
                        dataGridView1.Invalidate();
                    });

                    if (GetWebSocketConnection() != null)
                    {
                        ConnectedToWebSocketServer(true);
                        while (_webSocketClient != null && _webSocketClient.Connected == true)
                        {
                            // A host set from the Options menu takes effect here: the old
                            // connection is closed and the outer loop connects to the new host.
                            if (_webSocketClient != null && _webSocketClient.Host.Equals(_host) == false)
                            {
                                _webSocketClient.Close();
                                break;
                            }

                            lock (_webSocketClient)
                            {
                                Monitor.Wait(_webSocketClient, 30 * 1000);
                            }

                            try
                            {
                                _webSocketClient.sendFrame("");
                            }
                            catch (IOException ex)
                            {
                                _webSocketClient.Close();
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    String message = String.Format("Exception: {0} \n\nStack: {1}", e.Message, e.StackTrace);
                    FileLogger.Error(null, message);
                }

                ConnectedToWebSocketServer(false);

                Thread.Sleep(10 * 1000);
            }
        }

        private void showEventLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Edits every column except Name and Miscellaneous. On OK it removes those columns from
        /// the grid, adds the edited list back before Miscellaneous, saves settings, rebuilds the
        /// merged header groups, and sends "get_commands" to each saved device. Send failures,
        /// including having no connection at all, are ignored.
        /// </summary>
        private void editColumnsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DlgColumns dlg = new DlgColumns();

            List<ColumnInfo> columns = new List<ColumnInfo>();
            foreach( ColumnInfo ci in _columns)
            {
                if (!ci.HeaderText.Equals("miscellaneous", StringComparison.CurrentCultureIgnoreCase))
                {
                    columns.Add(ci);
                }
            }
            dlg.Columns = columns;

            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                // remove all the current columns except the name and the miscellaneous columns
                while (dataGridView1.Columns.Count > 2)
                {
                    // Index 1 is always the first column after the frozen Name column. Removing it
                    // until two columns remain leaves only Name and Miscellaneous.
                    dataGridView1.Columns.RemoveAt(1);
                }

                _columns = new List<ColumnInfo>();
                foreach( ColumnInfo ci in dlg.Columns )
                {
                    AddColumn(ci, ci.HeaderText);
                }

                SaveSettings();
                // set the left and right columns for the headers
                int left = 1;
                // Same header grouping as in MainDlg_Load: columns next to each other with equal
                // top-row text get a shared LeftColumn and RightColumn.
                for (int i = 2; i < this.dataGridView1.Columns.Count; i++)
                {
                    if (this.dataGridView1.Rows[0].Cells[i].Value.Equals(this.dataGridView1.Rows[0].Cells[i - 1].Value) == false)
                    {
                        // check all the old cells
                        for (int j = left; j < i; j++)
                        {
                            if (this.dataGridView1.Rows[0].Cells[j] is HMergedCell)
                            {
                                HMergedCell hmc = (HMergedCell)this.dataGridView1.Rows[0].Cells[j];
                                hmc.LeftColumn = left;
                                hmc.RightColumn = i - 1;
                            }
                        }

                        left = i;
                    }
                }

                dataGridView1.Refresh();
                foreach (var item in _deviceOrder)
                {
                    try
                    {
                        WebSocketConnection wsc = _webSocketClient;     // no connect from the form's thread
                        wsc.sendFrame(wsc.BuildJson(item, "get_commands", "").ToString());
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutBox1 about = new AboutBox1();

            about.ShowDialog(this);
        }

        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// Uploads the configuration.json written by SaveSettings to the host by FTP. It polls once
        /// a second and pumps window messages with DoEvents so the UI stays responsive until the
        /// upload reports it is no longer busy. The message box that follows does not check whether
        /// the upload succeeded.
        /// </summary>
        private void publishConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // "%2f" is the percent-encoded form of '/', placed in the FTP path.
            String destination = "/%2fflash/www/events";

            FTP.FtpFileInfo ffi = new FTP.FtpFileInfo();
            ffi.Name = "configuration.json";
            ffi.ParentDirectory = destination;

            FTP.FtpUpload up = new FTP.FtpUpload(_host, ffi);
            up.UploadFile(Path.Combine(Constants.USER_DIRECTORY, "configuration.json"));

            statusInfo.Text = "Uploading Configuration";
            while (up.IsBusy)
            {
                System.Threading.Thread.Sleep(1000);
                Application.DoEvents();
            }
            statusInfo.Text = "";
            MessageBox.Show(this, "Configuration file has been uploaded to " + _host, "Configuration Uploaded", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// A click on a macro button in a device row asks for confirmation, then sends "run_macro"
        /// with the column's macro name to that device. Header rows, text columns and offline
        /// devices are ignored.
        /// </summary>
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 2 ||
                e.ColumnIndex < 0 ||
                this.dataGridView1.Columns[e.ColumnIndex].GetType() != typeof(DataGridViewButtonColumn))
                return;

            DataGridViewColumn column = dataGridView1.Columns[e.ColumnIndex];
            DataGridViewRow row = dataGridView1.Rows[e.RowIndex];

            ColumnInfo ci = (ColumnInfo)column.Tag;
            if (!_jniorInfoBySerialNumber.ContainsKey(row.Tag.ToString()))
                return;     // the device is disconnected
            JniorInfo ji = _jniorInfoBySerialNumber[row.Tag.ToString()];
            DialogResult result = MessageBox.Show(this, "Are you sure you want to execute the following macro?\r\n\r\n" + ci.MacroName, "Confirm macro execution", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                String to = ji.SerialNumber;
                _webSocketClient.sendFrame(_webSocketClient.BuildJson(to, "run_macro", ci.MacroName).ToString());
            }
        }

        private void openLogsFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Mono's shell execute opens executables only: the folder goes to the desktop's opener
            System.Diagnostics.Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? "xdg-open" : "explorer.exe", "\"" + Constants.LOGS_DIRECTORY + "\"");
        }
    }
}
