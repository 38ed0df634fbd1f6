using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CinemaManager;
using Microsoft.Win32;
using Xunit;

// The host stand-in of stubs/, started for one test: the test types its lines and reads the frames it prints.
public sealed class Host : IDisposable
{
    public readonly string FtpRoot = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    private readonly Process _process;
    private readonly BlockingCollection<string> _printed = new BlockingCollection<string>();

    public Host()
    {
        string standIn = Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location), "jnior_host.py");
        // -u makes Python print unbuffered, so each line reaches Received as soon as it is
        // printed.
        _process = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-u \"" + standIn + "\" \"" + FtpRoot + "\"")
        {
            UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
        });
        // Data is null once the output ends.
        _process.OutputDataReceived += (sender, e) => { if (e.Data != null) _printed.Add(e.Data); };
        _process.BeginOutputReadLine();
        // Waits for the start-up line, so anything the test sends reaches a host that is ready.
        Received("JNIOR host stand-in");
    }

    public void Send(string message)
    {
        _process.StandardInput.WriteLine(message);
    }

    // the next printed line that holds all the parts
    public string Received(params string[] parts)
    {
        string line;
        // Waits up to 20 s for each line; lines without all the parts are dropped, and later calls
        // never see them.
        while (_printed.TryTake(out line, 20000))
        {
            if (parts.All(line.Contains))
                return line;
        }
        throw new TimeoutException("the host did not receive " + string.Join(" ", parts));
    }

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
    }
}

// The program, started by Program.Main on a thread of its own, with the Host setting at 127.0.0.1 and a temporary HOME.
public sealed class App : IDisposable
{
    public readonly MainDlg Dlg;

    // the temporary HOME; FileLogger writes under its Logs folder
    public static readonly string Home = Prepare();

    static string Prepare()
    {
        string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        // Runs only when the home folder lies under the temp folder, since the tests write logs
        // and files there.
        Assert.StartsWith(Path.GetTempPath(), home + "/");
        Registry.SetValue(MainDlg.CINEMA_MANAGER_KEY, "Host", "127.0.0.1");
        // home is passed on because Home is still null while its initializer runs.
        UseConfig("debug", home);
        FileLogger.Info(null, "Testing");   // FileLogger keeps the logLocation and logFileSize it reads first

        // no X input method: with the forms of several program threads in one process, Mono's XFilterEvent call for
        // the input method crashed the whole test process now and then (SIGSEGV); the tests type nothing
        Environment.SetEnvironmentVariable("MONO_WINFORMS_XIM_STYLE", "disabled");

        // Mono posts every BackgroundWorker's progress and completion to a control of the first thread that makes a
        // WindowsFormsSynchronizationContext: that thread is this one, which keeps taking them, not a program's thread
        ManualResetEvent made = new ManualResetEvent(false);
        Thread posts = new Thread(() =>
        {
            // Made before made.Set, so Prepare returns only once this thread is the first to make
            // one.
            new WindowsFormsSynchronizationContext();
            made.Set();
            // Keeps this thread taking the posted progress and completion calls.
            Application.Run();
        }) { IsBackground = true };
        posts.SetApartmentState(ApartmentState.STA);
        posts.Start();
        made.WaitOne();
        return home;
    }

    // the shipped eventmanager.config with the logs in HOME and the given logLevel
    public static void UseConfig(string logLevel, string home = null)
    {
        string folder = Path.GetDirectoryName(typeof(AppConfig).Assembly.Location);
        // Replacing "debug" sets the logLevel, and the log path is moved into HOME.
        File.WriteAllText(Path.Combine(folder, "tests.config"), File.ReadAllText(Path.Combine(folder, "eventmanager.config"))
            .Replace(@"C:\EVRARIA\EventManager\Logs", Path.Combine(home ?? Home, "Logs")).Replace("\"debug\"", "\"" + logLevel + "\""));
        AppConfig.Change("tests.config");
    }

    // a new start with the Settings.txt given, or with null a start on the files an earlier one left
    public App(string settings = "")
    {
        if (settings != null)
        {
            // Every file an earlier test left is deleted, so each start sees only the settings
            // given.
            foreach (string file in Directory.GetFiles(Constants.USER_DIRECTORY, "*", SearchOption.AllDirectories))
                File.Delete(file);
            File.WriteAllText(Path.Combine(Constants.USER_DIRECTORY, "Settings.txt"), settings);
        }
        // _macros is static and outlives a program started before, so it is cleared for this
        // start.
        MainDlg._macros.Clear();

        // Main is not public, so it is found and called through reflection.
        MethodInfo main = typeof(MainDlg).Assembly.GetType("CinemaManager.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
        Thread thread = new Thread(() => main.Invoke(null, null)) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        MainDlg started = null;
        // Forms of earlier starts stay open and carry a Tag; only an untagged visible MainDlg is
        // this start's.
        Until(() => (started = Forms<MainDlg>().FirstOrDefault(f => f.Visible && f.Tag == null)) != null);
        Dlg = started;
        Dlg.Tag = "started";
    }

    public static void Until(Func<bool> condition, int seconds = 20)
    {
        // The condition is tried before the deadline is checked, so one that holds at the last try
        // still passes.
        for (DateTime end = DateTime.Now.AddSeconds(seconds); !Holds(condition); Thread.Sleep(100))
        {
            if (DateTime.Now > end)
                throw new TimeoutException("condition not met in " + seconds + " s");
        }
    }

    static bool Holds(Func<bool> condition)
    {
        try
        {
            return condition();
        }
        catch (IOException)   // a file the program is writing
        {
            return false;
        }
    }

    static T[] Forms<T>()
    {
        try
        {
            return Application.OpenForms.OfType<T>().ToArray();
        }
        catch (InvalidOperationException)   // the collection changed while it was read
        {
            return new T[0];
        }
    }

    public T Ui<T>(Func<T> read)
    {
        // Invoke runs on the form's thread and waits for the result.
        return (T)Dlg.Invoke(read);
    }

    public void Ui(Action action)
    {
        Dlg.Invoke(action);
    }

    public T Field<T>(string name)
    {
        return (T)typeof(MainDlg).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Dlg);
    }

    public DataGridView Grid
    {
        get { return Field<DataGridView>("dataGridView1"); }
    }

    public string Status
    {
        get { return Ui(() => Field<ToolStripStatusLabel>("toolStripConnectionStatus").Text); }
    }

    // calls one of MainDlg's event handlers on the program's thread, without waiting: it may open a dialog
    public void Handler(string name, params object[] args)
    {
        MethodInfo handler = typeof(MainDlg).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
        Dlg.BeginInvoke((Action)(() => handler.Invoke(Dlg, args)));
    }

    // clicks a menu item of the main menu, given by its path of texts, without waiting
    public IAsyncResult Menu(params string[] path)
    {
        return Dlg.BeginInvoke((Action)(() =>
        {
            ToolStripItemCollection items = Dlg.MainMenuStrip.Items;
            ToolStripItem item = null;
            foreach (string text in path)
            {
                // First throws when no item at this level has the text.
                item = items.Cast<ToolStripItem>().First(i => i.Text == text);
                items = item is ToolStripMenuItem ? ((ToolStripMenuItem)item).DropDownItems : null;
            }
            item.PerformClick();
        }));
    }

    public T Dialog<T>(Func<T, bool> match = null) where T : Form
    {
        T dialog = null;
        Until(() => (dialog = Forms<T>().FirstOrDefault(f => f.Visible && (match == null || match(f)))) != null);
        return dialog;
    }

    // answers a message box or dialog by its title with the button of that text
    public void Answer(string title, string button)
    {
        Form dialog = Dialog<Form>(f => f.Text == title);
        // "&" marks a mnemonic in a button's text, so it is dropped before comparing.
        Ui(() => Controls(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick());
    }

    public static Control[] Controls(Control parent)
    {
        // Recurses, so controls nested at any depth are included.
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c))).ToArray();
    }

    // MainDlg's connection thread calls into the form as long as the process lives: the form stays, hidden, and its
    // thread stops taking calls, so that the thread waits instead of calling into a disposed form.
    public void Dispose()
    {
        Dlg.BeginInvoke((Action)(() =>
        {
            Dlg.Hide();
            // Sleeping forever keeps the form's thread from taking any further call.
            Thread.Sleep(Timeout.Infinite);
        }));
    }
}
