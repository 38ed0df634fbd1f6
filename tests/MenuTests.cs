/*
 * Drives main-menu items through App.Menu, which posts the click and returns an IAsyncResult.
 * EndInvoke on that result waits until the handler, including any dialog it opened, has returned.
 * Dialogs are found with App.Dialog and closed with App.Answer. Each test then checks the outcome
 * in the grid, Settings.txt, the frames the host received, the registry or the files the program
 * wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CinemaManager;
using Microsoft.Win32;
using Xunit;

public class MenuTests
{
    const string A = "001C2D000001";
    static readonly string SettingsFile = Path.Combine(Constants.USER_DIRECTORY, "Settings.txt");

    [Fact]
    public void SelectVisibleMacrosHidesTheUncheckedOnesFromTheDeviceMenu()
    {
        using (Host host = new Host())
        using (App app = new App(StartTests.Settings))
        {
            int row = DeviceTests.ConnectFirst(host, app);
            host.Send(DeviceTests.Message("macro_names", A, "Show Start,Lamp Off,Intermission"));
            App.Until(() => MainDlg._macros.ContainsKey("Intermission"));
            // The menu click is posted without waiting, because the dialog it opens blocks the
            // program's thread.
            IAsyncResult select = app.Menu("Edit", "Select Visible Macros");
            dlgFilterMacros dialog = app.Dialog<dlgFilterMacros>();
            app.Ui(() =>
            {
                CheckedListBox list = App.Controls(dialog).OfType<CheckedListBox>().Single();
                // Finds a macro's position among the dialog's MacroInfo items by its name.
                Func<string, int> index = name => list.Items.Cast<MacroInfo>().ToList().FindIndex(m => m.MacroName == name);
                // Unchecking Show Start hides it from the device menu, and checking Lamp Off shows
                // it.
                list.SetItemChecked(index("Show Start"), false);
                list.SetItemChecked(index("Lamp Off"), true);
            });
            app.Answer("Select Visible Macros", "OK");
            app.Dlg.EndInvoke(select);   // the menu item, which saves the settings once the dialog closes, is handled
            // The settings keep one JSON object per macro, holding its name and visibility.
            Assert.Contains("{\"name\":\"Show Start\",\"visible\":false}", File.ReadAllText(SettingsFile));
            // The visible macros now shown are Lamp Off and Intermission.
            Assert.Equal(new[] { "Auditorium 1", "", "Lamp Off", "Intermission" }, DeviceTests.RightClick(app, row, 0));
        }
    }

    [Fact]
    public void EditColumnsAddsAColumnOnOkAndChangesNothingOnCancel()
    {
        using (Host host = new Host())
        using (App app = new App(StartTests.Settings))
        {
            DeviceTests.ConnectFirst(host, app);
            app.Menu("Edit", "Edit Columns");
            DlgColumns dialog = app.Dialog<DlgColumns>();
            string[] properties = app.Ui(() =>
            {
                // Add creates a new column and selects it in the PropertyGrid, where its header is
                // then set.
                App.Controls(dialog).OfType<Button>().First(b => b.Text == "Add").PerformClick();
                PropertyGrid grid = App.Controls(dialog).OfType<PropertyGrid>().Single();
                ((ColumnInfo)grid.SelectedObject).HeaderText = "Door";
                // Climbs from the selected property up to the root, so the labels of every
                // property in every category can be read.
                GridItem root = grid.SelectedGridItem.Parent.Parent;
                return root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).Select(g => g.Label).ToArray();
            });
            Assert.Contains("Sound", properties);
            app.Answer("Edit Columns", "OK");
            // After OK the program asks the device for its commands, and Received waits for a line
            // holding both get_commands and A.
            Assert.Equal(A, (string)Newtonsoft.Json.Linq.JObject.Parse(host.Received("get_commands", A))["dest"]);
            Func<string[]> headers = () => app.Ui(() => app.Grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText).ToArray());
            // The new column is inserted before Miscellaneous.
            Assert.Equal(new[] { "Name", "Status", "Projector_Lamp", "Lights", "Door", "Miscellaneous" }, headers());
            // The lights column is still a button column after the columns are rebuilt.
            Assert.IsType<DataGridViewButtonColumn>(app.Ui(() => app.Grid.Columns["lights"]));
            string saved = File.ReadAllText(SettingsFile);
            Assert.Contains("{\"name\":\"Door\",", saved);

            IAsyncResult edit = app.Menu("Edit", "Edit Columns");
            dialog = app.Dialog<DlgColumns>();
            app.Ui(() =>
            {
                ListBox list = App.Controls(dialog).OfType<ListBox>().Single();
                // Changes the selection, renames item 1 in place and removes a column. Cancel must
                // undo all of these, leaving the grid and Settings.txt unchanged.
                list.SelectedIndex = 0;
                ((ColumnInfo)list.Items[1]).HeaderText = "Lamp";
                App.Controls(dialog).OfType<Button>().First(b => b.Text == "Remove").PerformClick();
            });
            app.Answer("Edit Columns", "Cancel");
            app.Dlg.EndInvoke(edit);
            Assert.Equal(new[] { "Name", "Status", "Projector_Lamp", "Lights", "Door", "Miscellaneous" }, headers());
            Assert.Equal(saved, File.ReadAllText(SettingsFile));
        }
    }

    [Fact]
    public void PublishConfigurationUploadsItToTheHost()
    {
        using (Host host = new Host())
        using (App app = new App())
        {
            DeviceTests.ConnectFirst(host, app);
            app.Menu("File", "Publish Configuration");
            app.Answer("Configuration Uploaded", "OK");
            Assert.Equal(File.ReadAllText(Path.Combine(Constants.USER_DIRECTORY, "configuration.json")),
                File.ReadAllText(Path.Combine(host.FtpRoot, "flash", "www", "events", "configuration.json")));
        }
    }

    [Fact]
    public void SetHostSavesTheNewHostAndConnectsToIt()
    {
        Assert.NotNull(App.Home);   // App sets the Host setting first
        Registry.SetValue(MainDlg.CINEMA_MANAGER_KEY, "Host", "127.1");   // this machine, spelt otherwise
        try
        {
            using (Host host = new Host())
            using (App app = new App())
            {
                IAsyncResult set = app.Menu("Tools", "Options", "Set Cinema Manager Host");
                // The dialog opens with the Host setting read from the registry.
                TextBox text = App.Controls(app.Dialog<Form>(f => f.Text == "Enter IP Address")).OfType<TextBox>().Single();
                Assert.Equal("127.1", app.Ui(() => text.Text));
                // the connection made to 127.1 is dropped, its address being spelt otherwise: the next one is made 10 s later
                App.Until(() => app.Field<string>("_connectionInfo") == "Connection Lost");
                app.Ui(() => text.Text = "127.0.0.1");
                app.Answer("Enter IP Address", "OK");
                app.Dlg.EndInvoke(set);
                // OK saves the typed address as the new Host setting.
                Assert.Equal("127.0.0.1", Registry.GetValue(MainDlg.CINEMA_MANAGER_KEY, "Host", null));
                App.Until(() => app.Field<string>("_connectionInfo") == null && app.Status == "Connected");
                host.Received("get_clients");
            }
        }
        finally
        {
            // Restores the setting the other tests use.
            Registry.SetValue(MainDlg.CINEMA_MANAGER_KEY, "Host", "127.0.0.1");
        }
    }

    [Fact]
    public void OpenLogsFolderOpensTheDeviceLogsFolder()
    {
        string bin = Directory.CreateDirectory(Path.Combine(App.Home, "bin")).FullName;
        string opened = Path.Combine(App.Home, "opened.txt");
        // An xdg-open script that only writes its first argument to opened.txt, so no real program
        // is started.
        File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > \"" + opened + "\"\n");
        Process.Start("chmod", "+x \"" + Path.Combine(bin, "xdg-open") + "\"").WaitForExit();
        string path = Environment.GetEnvironmentVariable("PATH");
        // Putting bin first in PATH makes the script win over any system xdg-open.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            using (App app = new App())
            {
                app.Menu("Tools", "Open Logs Folder");
                App.Until(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0);
                Assert.Equal(Constants.LOGS_DIRECTORY, File.ReadAllText(opened).Trim());
            }
        }
        finally
        {
            // Restores PATH for the other tests.
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    [Fact]
    public void AboutShowsTheProductAndVersionAndOkClosesIt()
    {
        using (App app = new App())
        {
            IAsyncResult about = app.Menu("About");
            Form box = app.Dialog<AboutBox1>();
            string[] texts = app.Ui(() => App.Controls(box).OfType<Label>().Select(l => l.Text).ToArray());
            Assert.Contains("EVRARIA Event Manager", texts);
            Assert.Contains("Version: " + Assembly.GetEntryAssembly().GetName().Version, texts);
            app.Answer("About Event Manager", "OK");
            // Pressing OK closes the box, and the menu handler then returns.
            Assert.True(about.AsyncWaitHandle.WaitOne(5000));
        }
    }

    [Fact]
    public void ExitClosesTheProgram()
    {
        using (App app = new App())
        {
            ManualResetEvent closed = new ManualResetEvent(false);
            // FormClosed is attached on the program's thread. The handler signals and then never
            // returns, so the form is not disposed.
            app.Ui(() => app.Dlg.FormClosed += (sender, e) =>
            {
                closed.Set();
                Thread.Sleep(Timeout.Infinite);   // keeps the form, as App.Dispose does
            });
            app.Menu("File", "Exit");
            // Exit must close the form within 5 s.
            Assert.True(closed.WaitOne(5000));
        }
    }
}
