/*
 * Drives the running program against a Host process through the App harness. Each test sends host
 * messages as compact JSON built by Message, waits with App.Until for the grid or files to change,
 * and checks the frames the program sent back through Host.Received. Connect shows the order the
 * code needs: a device's connect message goes first, then an id, and the get_clients that answers
 * the id proves the connect was handled. Private controls and handlers are reached by reflection,
 * and reads of the grid go through App.Ui so they run on the program's thread. RowOf, Value and
 * BackColor find a device's row by the serial number kept in its Tag.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CinemaManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

public class DeviceTests
{
    /// <summary>
    /// Serial numbers used as the source of device messages and as the Tag of each device's row in
    /// the grid.
    /// </summary>
    const string A = "001C2D000001", B = "001C2D000002";

    public static string Message(string command, string source, string value)
    {
        // Formatting.None keeps the JSON on one line, because Host.Send writes each message as one
        // line for the host to read.
        return new JObject { { "command", command }, { "source", source }, { "value", value } }.ToString(Formatting.None);
    }

    // waits for the program's session, then connects Auditorium 1 (A) and returns its row
    public static int ConnectFirst(Host host, App app)
    {
        // The program asks for get_clients once its session starts, so waiting for it makes sure
        // the connection is up before the device is announced.
        host.Received("get_clients");
        return Connect(host, app, A, "Auditorium 1|10.0.0.49");
    }

    // connects the device and waits for its row and for the settings its connection saves: the program takes the
    // host's messages in turn, and a next id is answered with get_clients only once the connection is handled
    public static int Connect(Host host, App app, string serialNumber, string info)
    {
        host.Send(Message("connect", serialNumber, info));
        // Because the program handles the host's messages in turn, the get_clients that answers
        // this id can only come after the connect above has been handled.
        host.Send(Message("id", "", "saved"));
        host.Received("get_clients");
        int row = -1;
        // The assignment inside the lambda keeps the last index found. Device rows start at index
        // 2 because rows 0 and 1 stay above them, so a result of -1 or less than 2 keeps the loop
        // polling.
        App.Until(() => (row = RowOf(app, serialNumber)) >= 2);
        return row;
    }

    static int RowOf(App app, string serialNumber)
    {
        // Calling Equals on the serial number works for rows whose Tag is null. DefaultIfEmpty(-1)
        // gives -1 when no row carries the serial number.
        return app.Ui(() => app.Grid.Rows.Cast<DataGridViewRow>().Where(r => serialNumber.Equals(r.Tag)).Select(r => r.Index).DefaultIfEmpty(-1).First());
    }

    static object Value(App app, string serialNumber, string column)
    {
        // If the device has no row, RowOf gives -1 and the row indexer throws.
        return app.Ui(() => app.Grid.Rows[RowOf(app, serialNumber)].Cells[column].Value);
    }

    static Color? BackColor(App app, string serialNumber, string column)
    {
        // Reads FlashUpdateCell's private _backColor by reflection. Null means the flashing cell
        // is in its uncoloured phase, or that the flash has stopped.
        return app.Ui(() => (Color?)typeof(FlashUpdateCell).GetField("_backColor", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(app.Grid.Rows[RowOf(app, serialNumber)].Cells[column]));
    }

    // right-clicks the cell and returns the texts of the menu that opens
    public static string[] RightClick(App app, int row, int column)
    {
        // The click goes to the centre of the cell in grid coordinates; for example, a cell at X
        // 100 with width 80 is clicked at X 140.
        Rectangle cell = app.Ui(() => app.Grid.GetCellDisplayRectangle(column, row, false));
        // Handler posts the call without waiting. The Ui call that follows is queued behind it on
        // the same thread, so the menu is filled before its texts are read.
        app.Handler("dataGridView1_MouseClick", app.Grid, new MouseEventArgs(MouseButtons.Right, 1, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0));
        return app.Ui(() => app.Field<ContextMenuStrip>("contextMenuStrip2").Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray());
    }

    static void RanMacro(Host host, string macro)
    {
        // Waits for the host to print a run_macro frame, then checks that it targets device A and
        // carries the chosen macro name.
        JObject sent = JObject.Parse(host.Received("run_macro"));
        Assert.Equal(A, (string)sent["dest"]);
        Assert.Equal(macro, (string)sent["value"]);
    }

    public static void ChooseFromMenu(App app, string text)
    {
        // Posted with BeginInvoke because the click can open a confirmation box that blocks the
        // program's thread until App.Answer presses a button.
        app.Dlg.BeginInvoke((Action)(() => app.Field<ContextMenuStrip>("contextMenuStrip2").Items.Cast<ToolStripItem>().First(i => i.Text == text).PerformClick()));
    }

    [Fact]
    public void HostGoingAwayShowsConnectionLostAndReconnectsTenSecondsLater()
    {
        Host host = new Host();
        using (App app = new App())
        {
            // TextChanged fires on the program's thread while the test thread reads the queue, so
            // the collection must be concurrent.
            ConcurrentQueue<string> shown = new ConcurrentQueue<string>();
            ToolStripStatusLabel status = app.Field<ToolStripStatusLabel>("toolStripConnectionStatus");
            app.Ui(() => status.TextChanged += (sender, e) => shown.Enqueue(status.Text));
            App.Until(() => app.Status == "Connected");
            // Killing the host process drops the program's connection.
            host.Dispose();
            App.Until(() => app.Status == "Not Connected");
            // The reconnect is expected between 9 and 15 s after this moment, which leaves room
            // around a 10 s wait and the 100 ms polling.
            DateTime lost = DateTime.Now;
            Assert.Equal("Connection Lost", app.Field<string>("_connectionInfo"));
            using (host = new Host())
            {
                App.Until(() => app.Status == "Connected");
                Assert.InRange((DateTime.Now - lost).TotalSeconds, 9, 15);
                // SkipWhile drops the texts from the first connection, so only the states after
                // the loss are compared, in order.
                Assert.Equal(new[] { "Not Connected", "Connecting", "Connected" }, shown.SkipWhile(s => s != "Not Connected"));
                Assert.Null(app.Field<string>("_connectionInfo"));
                host.Received("get_clients");
            }
        }
    }

    [Fact]
    public void SessionIdIsShownAndTheClientsAreAskedFor()
    {
        using (Host host = new Host())
        using (App app = new App())
        {
            host.Received("get_clients");
            // The session id "abc" must come back upper-cased, both as the source of the next
            // get_clients and in the status bar.
            host.Send(Message("id", "", "abc"));
            JObject sent = JObject.Parse(host.Received("get_clients"));
            Assert.Equal("ABC", (string)sent["source"]);
            Assert.Equal("Session Id: ABC", app.Ui(() => app.Field<ToolStripStatusLabel>("statusSessionId").Text));
        }
    }

    [Fact]
    public void ConnectAddsTheDeviceInItsSavedOrderWithConnectedInTheStatusColumn()
    {
        using (Host host = new Host())
        using (App app = new App(StartTests.Settings))
        {
            ConnectFirst(host, app);
            Connect(host, app, B, "Auditorium 2|10.0.0.50");
            // Skip(2) passes the two top rows. B is listed before A although A connected first,
            // which follows the saved order.
            Assert.Equal(new object[] { B, A }, app.Ui(() => app.Grid.Rows.Cast<DataGridViewRow>().Skip(2).Select(r => r.Tag).ToArray()));
            Assert.Equal("Auditorium 1", Value(app, A, "name"));
            App.Until(() => "Connected".Equals(Value(app, A, "status")));
            // The ?? "" lets the check pass whether the cell is empty or null.
            Assert.Equal("", Value(app, A, "miscellaneous") ?? "");
            // Connecting saves the serial number with its alias to Settings.txt and the alias to
            // configuration.json.
            Assert.Contains(A + ",Auditorium 1", File.ReadAllText(Path.Combine(Constants.USER_DIRECTORY, "Settings.txt")));
            Assert.Contains("\"Alias\": \"Auditorium 2\"", File.ReadAllText(Path.Combine(Constants.USER_DIRECTORY, "configuration.json")));
        }
    }

    [Fact]
    public void ConnectWithoutAStatusColumnShowsConnectedInMiscellaneous()
    {
        // The default empty settings have no status column, so the connected state lands in
        // miscellaneous.
        using (Host host = new Host())
        using (App app = new App())
        {
            ConnectFirst(host, app);
            App.Until(() => "Connected".Equals(Value(app, A, "miscellaneous")));
        }
    }

    [Fact]
    public void UpdateShowsEachValueInItsColumnWithItsColourAndLogsIt()
    {
        using (Host host = new Host())
        using (App app = new App(StartTests.Settings))
        {
            int row = ConnectFirst(host, app);
            // Selecting the row makes the update appear in richTextBox1 too, which is checked
            // below.
            app.Ui(() => app.Grid.Rows[row].Selected = true);
            // One update carries several name=value pairs separated by semicolons. Other matches
            // no column, so it goes to miscellaneous.
            host.Send(Message("update", A, "Status=Online;Projector_Lamp=On;Other=x"));
            App.Until(() => "x".Equals(Value(app, A, "miscellaneous")));
            Assert.Equal("Online", Value(app, A, "status"));
            Assert.Equal("On", Value(app, A, "projector_lamp"));
            Assert.Equal(Color.FromArgb(-6751336), BackColor(app, A, "status"));
            // The lamp cell flashes. Waiting for its colour to go off and then come back shows
            // that the timer keeps toggling it.
            App.Until(() => BackColor(app, A, "projector_lamp") == null);
            App.Until(() => BackColor(app, A, "projector_lamp") == Color.FromArgb(-65536));
            string[] log = File.ReadAllLines(Path.Combine(Constants.LOGS_DIRECTORY, A + ".txt"));
            // Each log line is a timestamp, ", " and one pair. Cutting after the first ", " leaves
            // the pair, so "…, Status=Online" becomes "Status=Online".
            Assert.Equal(new[] { "Status=Online", "Projector_Lamp=On", "Other=x" }, log.Select(l => l.Substring(l.IndexOf(", ") + 2)));
            App.Until(() => app.Ui(() => app.Field<RichTextBox>("richTextBox1").Text).Contains("Projector_Lamp=On"));

            // A status message fills the same column as an update does.
            host.Send(Message("status", A, "Status=Offline"));
            App.Until(() => "Offline".Equals(Value(app, A, "status")));
        }
    }

    [Fact]
    public void DisconnectGreysTheRowAndEmptiesItsCells()
    {
        using (Host host = new Host())
        using (App app = new App(StartTests.Settings))
        {
            int row = ConnectFirst(host, app);
            App.Until(() => "Connected".Equals(Value(app, A, "status")));
            // A disconnect empties the device's cells and greys its row, but the row stays in the
            // grid.
            host.Send(Message("disconnected", A, ""));
            App.Until(() => "".Equals(Value(app, A, "status")));
            Assert.Equal(Color.LightGray, app.Ui(() => app.Grid.Rows[row].DefaultCellStyle.ForeColor));
        }
    }

    [Fact]
    public void DeviceMenuRunsAVisibleMacroOnceConfirmed()
    {
        using (Host host = new Host())
        using (App app = new App(StartTests.Settings))
        {
            int row = ConnectFirst(host, app);
            // The macro names arrive comma-separated. MainDlg._macros is static, and each new App
            // clears it.
            host.Send(Message("macro_names", A, "Show Start,Lamp Off,Intermission"));
            App.Until(() => MainDlg._macros.ContainsKey("Intermission"));
            // The menu holds the device name, a separator with empty text, and only the macros the
            // settings mark visible, so Lamp Off is left out.
            Assert.Equal(new[] { "Auditorium 1", "", "Show Start", "Intermission" }, RightClick(app, row, 0));
            ChooseFromMenu(app, "Intermission");
            // The macro is sent only after Yes is pressed in the confirmation box.
            app.Answer("Confirm macro execution", "Yes");
            RanMacro(host, "Intermission");
        }
    }

    [Fact]
    public void MacroButtonRunsTheColumnsMacroOnceConfirmed()
    {
        using (Host host = new Host())
        using (App app = new App(StartTests.Settings))
        {
            int row = ConnectFirst(host, app);
            // lights is a button column, and its cell text is the name of the macro the button
            // runs.
            int column = app.Ui(() => app.Grid.Columns["lights"].Index);
            Assert.Equal("Lights On", Value(app, A, "lights"));
            app.Handler("dataGridView1_CellClick", app.Grid, new DataGridViewCellEventArgs(column, row));
            app.Answer("Confirm macro execution", "Yes");
            RanMacro(host, "Lights On");

            // Waiting for the get_clients that answers the id makes sure the disconnect has been
            // handled before the click.
            host.Send(Message("disconnected", A, ""));
            host.Send(Message("id", "", "handled"));
            host.Received("get_clients");
            // Called with Invoke instead of Handler, so the test waits for the handler to return.
            // A confirmation box opened there would hold the call.
            MethodInfo click = typeof(MainDlg).GetMethod("dataGridView1_CellClick", BindingFlags.Instance | BindingFlags.NonPublic);
            app.Ui(() => click.Invoke(app.Dlg, new object[] { app.Grid, new DataGridViewCellEventArgs(column, row) }));   // nothing to run
        }
    }

    [Fact]
    public void AcknowledgeStopsTheFlashOfTheCell()
    {
        using (Host host = new Host())
        using (App app = new App(StartTests.Settings))
        {
            int row = ConnectFirst(host, app);
            // The value Off starts the flash in projector_lamp that Acknowledge must stop.
            host.Send(Message("update", A, "Projector_Lamp=Off"));
            App.Until(() => "Off".Equals(Value(app, A, "projector_lamp")));
            Assert.Contains("Acknowledge", RightClick(app, row, app.Ui(() => app.Grid.Columns["projector_lamp"].Index)));
            ChooseFromMenu(app, "Acknowledge");
            // Acknowledging sets the cell's private timer to null and clears _backColor, which is
            // checked next.
            App.Until(() => app.Ui(() => typeof(FlashUpdateCell).GetField("timer", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(app.Grid.Rows[row].Cells["projector_lamp"])) == null);
            Assert.Null(BackColor(app, A, "projector_lamp"));
        }
    }

    [Fact]
    public void DraggingARowOntoAnotherReordersAndSavesTheDevices()
    {
        using (Host host = new Host())
        using (App app = new App())
        {
            int rowA = ConnectFirst(host, app);
            int rowB = Connect(host, app, B, "Auditorium 2|10.0.0.50");
            // MouseDown takes grid coordinates, while the drop point is converted to screen
            // coordinates because DragEventArgs carries screen coordinates.
            Rectangle from = app.Ui(() => app.Grid.GetRowDisplayRectangle(rowB, false));
            Point onto = app.Ui(() => app.Grid.PointToScreen(app.Grid.GetRowDisplayRectangle(rowA, false).Location + new Size(5, 5)));
            app.Handler("dataGridView1_MouseDown", app.Grid, new MouseEventArgs(MouseButtons.Left, 1, from.X + 5, from.Y + 5, 0));
            // The dragged row, wrapped as drag data, is handed to the drop handler.
            DataObject row = app.Ui(() => new DataObject(app.Grid.Rows[rowB]));
            app.Handler("dataGridView1_DragDrop", app.Grid, new DragEventArgs(row, 0, onto.X, onto.Y, DragDropEffects.Move, DragDropEffects.Move));
            // The new order is sent to the host as serial numbers joined by commas.
            Assert.Equal(B + "," + A, (string)JObject.Parse(host.Received("save_order"))["value"]);
            // This empty call returns only after the queued drop handler has finished.
            app.Ui(() => { });   // the drop, which saves the settings after sending save_order, is handled
            Assert.Equal(new[] { B, A }, app.Field<System.Collections.Generic.List<string>>("_deviceOrder"));
            // Settings.txt must now list B's line right before A's line.
            Assert.Contains(B + ",Auditorium 2\n" + A, File.ReadAllText(Path.Combine(Constants.USER_DIRECTORY, "Settings.txt")));

            // Dragging row 1 onto a device row must change neither the saved order nor the rows.
            Rectangle header = app.Ui(() => app.Grid.GetRowDisplayRectangle(1, false));   // the column names stay on top
            app.Handler("dataGridView1_MouseDown", app.Grid, new MouseEventArgs(MouseButtons.Left, 1, header.X + 5, header.Y + 5, 0));
            row = app.Ui(() => new DataObject(app.Grid.Rows[1]));
            onto = app.Ui(() => app.Grid.PointToScreen(app.Grid.GetRowDisplayRectangle(3, false).Location + new Size(5, 5)));
            app.Handler("dataGridView1_DragDrop", app.Grid, new DragEventArgs(row, 0, onto.X, onto.Y, DragDropEffects.Move, DragDropEffects.Move));
            app.Ui(() => { });
            Assert.Equal(new[] { B, A }, app.Field<System.Collections.Generic.List<string>>("_deviceOrder"));
            // Rows 0 and 1 carry no Tag, and the device rows keep the order B then A.
            Assert.Equal(new object[] { null, null, B, A }, app.Ui(() => app.Grid.Rows.Cast<DataGridViewRow>().Select(r => r.Tag).ToArray()));
        }
    }

    [Fact]
    public void ClickingARowShowsItsInfoAndTheLogLinesOfTheLastHour()
    {
        using (Host host = new Host())
        using (App app = new App())
        {
            int row = ConnectFirst(host, app);
            // One line is two hours old and one is a minute old, so only Door=Closed falls within
            // the last hour.
            File.WriteAllText(Path.Combine(Constants.LOGS_DIRECTORY, A + ".txt"), DateTime.Now.AddHours(-2) + ", Door=Open\n" + DateTime.Now.AddMinutes(-1) + ", Door=Closed\n");
            app.Ui(() => app.Grid.Rows[row].Selected = true);
            // MouseUp on the selected row fills the pane with that row's info and recent log
            // lines.
            app.Handler("dataGridView1_MouseUp", app.Grid, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            string pane = null;
            App.Until(() => (pane = app.Ui(() => app.Field<RichTextBox>("richTextBox1").Text)).Contains("Door=Closed"));
            // The pane starts with the name and IP address from the device's connect message.
            Assert.StartsWith("Auditorium 1  |  10.0.0.49", pane);
            Assert.DoesNotContain("Door=Open", pane);
        }
    }
}
