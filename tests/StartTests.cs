/*
 * Checks that starting the program with a settings text builds the main window from it, and that
 * what one run saves is read back by the next run. The Settings text has three marked sections:
 * device lines of an id and a name, one JSON line per column, and one JSON line per macro. The
 * first test starts from Settings and checks the window title, version label, grid columns, macros
 * and start-up log. The second test connects devices in a first run, then starts a second App with
 * null and checks the same columns, macros and device order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CinemaManager;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Devices are listed with Auditorium 2 first, and the second test expects that order back, so
    /// the order is kept as written rather than sorted.
    /// </summary>
    public const string Settings = "## Devices ##\n001C2D000002,Auditorium 2\n001C2D000001,Auditorium 1\n## Columns ##\n" +
        "{\"name\":\"Status\",\"column_color\":-6751336,\"color_duration\":10,\"background_state\":\"solid\",\"acknowledgement_required\":false,\"sound\":null,\"sound_duration\":10,\"loop_sound\":false,\"macro\":\"\"}\n" +
        "{\"name\":\"Projector_Lamp\",\"column_color\":-65536,\"color_duration\":10,\"background_state\":\"flash\",\"acknowledgement_required\":true,\"sound\":null,\"sound_duration\":10,\"loop_sound\":false,\"macro\":\"\"}\n" +
        "{\"name\":\"Lights\",\"column_color\":-16776961,\"color_duration\":10,\"background_state\":\"solid\",\"acknowledgement_required\":false,\"sound\":null,\"sound_duration\":10,\"loop_sound\":false,\"macro\":\"Lights On\"}\n" +
        "## Macros ##\n{\"name\":\"Show Start\",\"visible\":true}\n{\"name\":\"Lamp Off\",\"visible\":false}\n";

    [Fact]
    public void StartShowsTheMainWindowWithTheSavedColumnsAndMacros()
    {
        // The log sits under App.Home in Logs and is named after the entry assembly; deleting it
        // first means the start message found at the end can only come from this run.
        string log = Path.Combine(App.Home, "Logs", Assembly.GetEntryAssembly().GetName().Name + ".log");
        File.Delete(log);
        using (App app = new App(Settings))
        {
            Assert.Equal("EVRARIA Event Manager", app.Ui(() => app.Dlg.Text));
            Assert.Equal("Version: " + Assembly.GetEntryAssembly().GetName().Version, app.Ui(() => app.Field<ToolStripStatusLabel>("toolStripVersion").Text));
            // The grid adds Name before the saved columns and Miscellaneous after them, and the
            // three saved columns keep their order from Settings.
            Assert.Equal(new[] { "Name", "Status", "Projector_Lamp", "Lights", "Miscellaneous" }, app.Ui(() => app.Grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText).ToArray()));
            // The column is looked up by the lower-case name "lights"; Lights is the only saved
            // column with a non-empty macro.
            Assert.IsType<DataGridViewButtonColumn>(app.Ui(() => app.Grid.Columns["lights"]));
            // _macros is a static dictionary on MainDlg, so it is read without going through
            // app.Ui.
            Assert.False(MainDlg._macros["Lamp Off"].Visible);
            Assert.True(MainDlg._macros["Show Start"].Visible);
            App.Until(() => File.Exists(log) && File.ReadAllText(log).Contains("Starting Event Manager"));
        }
    }

    [Fact]
    public void SavedSettingsComeBackOnTheNextStart()
    {
        string file = Path.Combine(Constants.USER_DIRECTORY, "Settings.txt");
        using (Host host = new Host())
        {
            using (App first = new App(Settings))
            {
                File.Delete(file);   // what the next start reads is what this one saves
                DeviceTests.ConnectFirst(host, first);
                DeviceTests.Connect(host, first, "001C2D000002", "Auditorium 2|10.0.0.50");
                // The saved file lists the devices in the same order as the Settings text,
                // Auditorium 2 first.
                Assert.Contains("001C2D000002,Auditorium 2\n001C2D000001,Auditorium 1\n", File.ReadAllText(file));
            }
            using (App next = new App(null))
            {
                Assert.Equal(new[] { "Name", "Status", "Projector_Lamp", "Lights", "Miscellaneous" }, next.Ui(() => next.Grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText).ToArray()));
                // The column's Tag holds its ColumnInfo, and the saved "flash" state comes back as
                // ColorState.Flash.
                Assert.Equal(ColumnInfo.ColorState.Flash, next.Ui(() => ((ColumnInfo)next.Grid.Columns["projector_lamp"].Tag).BackgroundState));
                Assert.False(MainDlg._macros["Lamp Off"].Visible);
                Assert.True(MainDlg._macros["Show Start"].Visible);
                // _deviceOrder is a private field read through App.Field, and it keeps the saved
                // order rather than sorting the ids.
                Assert.Equal(new[] { "001C2D000002", "001C2D000001" }, next.Field<List<string>>("_deviceOrder"));
            }
        }
    }
}
