/*
 * Log lines from any thread go into a shared queue, and one background thread writes them to
 * per-name files. The public level methods all lead to the private Log, which drops messages above
 * the configured level and stamps each message. It then resolves the file path under the log
 * folder and enqueues one Entry per text line, pulsing the queue. The writer thread, started by
 * the static constructor, drains the queue and moves a file into a Backups folder when an append
 * would push it past the size limit. Every 30 seconds it also rewrites a statistics file. Failures
 * inside the logger and unhandled exceptions are reported through EventViewer instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;

public class FileLogger
{
    private class Entry
    {
        public string Filename;
        public string Message;

        public Entry(string filename, string message)
        {
            Filename = filename;
            Message = message;
        }
    }

    /// <summary>
    /// Lower values are more severe, and Log drops any message whose level is numerically greater
    /// than the cutoff. Vital sits between warn and info, so logLevel "warn" suppresses vital
    /// messages as well as info and debug.
    /// </summary>
    private enum ALERT_LEVEL : int {fatal, error, warn, vital, info, debug}

    private static object filelock = new object();
    private static string LOG_LOCATION = @"C:\EVRARIA\EventManager\Logs";
    private static string APP_NAME = "EventManager";
    private static int FILE_SIZE = 1024 * 1024;     // logFileSize's default, in bytes
    /// <summary>
    /// The 34 spaces match the prefix of a first line: a 23-character timestamp plus an
    /// 11-character level label. Continuation lines of a multi-line message therefore align under
    /// the text.
    /// </summary>
    private static string SPACES = new string(' ', 34);
    /// <summary>
    /// Holds full log file paths that have already received the version banner during this process.
    /// Each path gets the banner once, before its first message.
    /// </summary>
    private static List<string> _fileNames = new List<string>();

    /// <summary>
    /// Shared between callers of Log and the writer thread, and always accessed under its own lock.
    /// It is also the monitor that the writer waits on.
    /// </summary>
    private static Queue<Entry> _logger = new Queue<Entry>(4096);

    private static long LogEntries = 0;

    private static DateTime LogStartTime = DateTime.Now;

    /// <summary>
    /// The first statistics write happens 60 seconds after start, and later ones are scheduled 30
    /// seconds after the previous scheduled time.
    /// </summary>
    private static DateTime NextLogEntryTime = DateTime.Now.AddSeconds(60);

    /// <summary>
    /// Counts the entries written to each file path since start, for the statistics file.
    /// </summary>
    private static Dictionary<string, int> EntriesByFile = new Dictionary<string, int>();

    static FileLogger()
    {
        AppDomain currentDomain = AppDomain.CurrentDomain;

        currentDomain.UnhandledException += new UnhandledExceptionEventHandler(UncaughtExceptionHandler);

        try
        {
            string location = AppConfig.GetAppSetting("logLocation", LOG_LOCATION);

            if (location != null) LOG_LOCATION = location;

            string size = AppConfig.GetAppSetting("logFileSize", "1024");

            // logFileSize is in kilobytes, so the default "1024" gives 1024 * 1024 = 1,048,576
            // bytes. A non-numeric value throws here and leaves FILE_SIZE and APP_NAME at their
            // defaults.
            if (size != null) FILE_SIZE = int.Parse(size) * 1024;

            if (Assembly.GetEntryAssembly() != null)
            {
                APP_NAME = Assembly.GetEntryAssembly().GetName().Name;
            }
        }
        catch (Exception)
        {
        }

        Start();    // a setting that cannot be read leaves its default, and the messages are still written
    }

    /// <summary>
    /// Reports crashes to the event log rather than to a file, because the writer thread may never
    /// get to write queued entries once the process is going down.
    /// </summary>
    private static void UncaughtExceptionHandler(object sender, UnhandledExceptionEventArgs args)
    {
        Exception ex = (Exception) args.ExceptionObject;

        string message = string.Format("Uncaught Exception: {0} \n\nStack: {1}", ex.Message, ex.StackTrace);

        EventViewer.Log(message, EventLogEntryType.Error);
    }

    public static void Debug(string filename, string text)
    {
        Log(filename, text, ALERT_LEVEL.debug);
    }

    public static void Info(string filename, string text)
    {
        Log(filename, text, ALERT_LEVEL.info);
    }

    public static void Warn(string filename, string text)
    {
        Log(filename, text, ALERT_LEVEL.warn);
    }

    /// <summary>
    /// An exception that was created but never thrown has no stack trace. In that case the current
    /// call stack is appended in the same "   at ... in file:line n" form.
    /// </summary>
    public static void Error(string filename, Exception ex)
    {
        string buffer = ex.ToString();

        if (ex.StackTrace == null)
        {
            buffer += "\r\n";

            StackTrace stackTrace = new StackTrace(true);
            StackFrame[] frames = stackTrace.GetFrames();
            // Starting at frame 1 skips this method's own frame, so the trace begins at the
            // caller.
            for (int count = 1; count < frames.Length; count++)
            {
                StackFrame frame = frames[count];
                buffer += "   at " + frame.GetMethod() + " in " + frame.GetFileName() + ":line " +
                          frame.GetFileLineNumber()
                          + "\r\n";
            }
        }
        Error(filename, buffer);
    }

    public static void Error(string filename, string message, Exception ex)
    {
        // this is a bit of a complicated method but it allows us to really get some extra info in the stack trace
        // it nests a new exception within the original exception (so we can add some extra details)
        Error(filename, new Exception(message, ex).ToString());
    }

    /// <summary>
    /// Each error goes to the named file, to the application's main file and to the shared Error
    /// file. With a null filename, only the last two receive it.
    /// </summary>
    public static void Error(string filename, string text)
    {
        text = "!!! " + text;
        if (filename != null)
            Log(filename, text, ALERT_LEVEL.error);
        Log(null, text, ALERT_LEVEL.error);
        Log("Error", text, ALERT_LEVEL.error);
    }

    public static void Fatal(string filename, string text)
    {
        text = "!!! " + text;
        if (filename != null)
            Log(filename, text, ALERT_LEVEL.fatal);
        Log(null, text, ALERT_LEVEL.fatal);
        Log("Error", text, ALERT_LEVEL.fatal);
    }

    /// <summary>
    /// Vital messages are copied to the main application file, but not to the Error file.
    /// </summary>
    public static void Vital(string filename, string text)
    {
        text = "*** " + text;
        if (filename != null)
            Log(filename, text, ALERT_LEVEL.vital);
        Log(null, text, ALERT_LEVEL.vital);
    }

    /// <summary>
    /// Creates missing parent folders first by recursing up to the root. Then it creates the folder
    /// itself; a failure throws from Create, so a return value of true only means the folder now
    /// exists.
    /// </summary>
    public static bool EnsureDirectoryExists(DirectoryInfo path)
    {
        if (path.Exists) return true;
        if (path.Parent != null) EnsureDirectoryExists(new DirectoryInfo(path.Parent.FullName));
        path.Create();
        return true;
    }

    /// <summary>
    /// The logLevel setting is read on every call, so a change takes effect without a restart when
    /// the setting source reflects it. Any exception here is sent to the event log and is not
    /// passed to the caller.
    /// </summary>
    private static void Log(string filename, string text, ALERT_LEVEL level)
    {
        try
        {
            string showLevel = AppConfig.GetAppSetting("logLevel", "debug");

            ALERT_LEVEL cutOff = ALERT_LEVEL.debug;

            // An unrecognised logLevel leaves the cutoff at debug, so every message is written.
            if (showLevel.Equals("debug", StringComparison.CurrentCultureIgnoreCase)) cutOff = ALERT_LEVEL.debug;
            else if (showLevel.Equals("info", StringComparison.CurrentCultureIgnoreCase)) cutOff = ALERT_LEVEL.info;
            else if (showLevel.Equals("vital", StringComparison.CurrentCultureIgnoreCase)) cutOff = ALERT_LEVEL.vital;
            else if (showLevel.Equals("warn", StringComparison.CurrentCultureIgnoreCase)) cutOff = ALERT_LEVEL.warn;
            else if (showLevel.Equals("error", StringComparison.CurrentCultureIgnoreCase)) cutOff = ALERT_LEVEL.error;
            else if (showLevel.Equals("fatal", StringComparison.CurrentCultureIgnoreCase)) cutOff = ALERT_LEVEL.fatal;

            if (level > cutOff) return;

            DateTime now = DateTime.Now;

            // The 23-character timestamp plus an 11-character label, such as "   WARN    ", gives
            // the 34-character prefix that SPACES pads to.
            string dateAndTime = now.ToString("yyyy-MM-dd HH:mm:ss.fff");

            switch (level)
            {
                case ALERT_LEVEL.vital:
                    dateAndTime += "   VITAL   ";
                    break;
                case ALERT_LEVEL.fatal:
                    dateAndTime += "   FATAL   ";
                    break;
                case ALERT_LEVEL.error:
                    dateAndTime += "   ERROR   ";
                    break;
                case ALERT_LEVEL.warn:
                    dateAndTime += "   WARN    ";
                    break;
                case ALERT_LEVEL.info:
                    dateAndTime += "   INFO    ";
                    break;
                case ALERT_LEVEL.debug:
                    dateAndTime += "   DEBUG   ";
                    break;
            }

            // filelock serialises path resolution and the first-use check of _fileNames. The
            // nested call to Log below takes the same lock again, which the monitor allows on the
            // same thread.
            lock (filelock)
            {
                string location = LOG_LOCATION;

                EnsureDirectoryExists(new DirectoryInfo(location));

                if (filename == null)
                    filename = APP_NAME;

                filename = filename.Replace('/', '_');

                // Slashes become underscores, and names not already starting with the application
                // name get it as a prefix. For example, with APP_NAME "App", the filename
                // "Orders/Import" becomes App_Orders_Import.log, while a null filename becomes
                // App.log.
                if (filename.StartsWith(APP_NAME)) location = Path.Combine(location, filename + ".log");
                else location = Path.Combine(location, APP_NAME + "_" + filename + ".log");

                // The path is added before the recursive banner call, so that inner call finds it
                // and does not recurse again. The banner is enqueued ahead of this message, but it
                // is dropped when the cutoff is below vital.
                if (!_fileNames.Contains(location))
                {
                    _fileNames.Add(location);

                    Log(filename, "************************************************** v" + Assembly.GetEntryAssembly().GetName().Version.ToString(), ALERT_LEVEL.vital);
                }

                // Empty entries are removed, so blank lines vanish and "\r\n" endings never create
                // empty log lines. Only the first line gets the timestamp and level; the rest get
                // SPACES.
                string[] lines = text.Split(new char[] {'\r', '\n',}, StringSplitOptions.RemoveEmptyEntries);

                for (int count = 0; count < lines.Length; count++)
                {
                    string line = lines[count];

                    lock (_logger)
                    {
                        // queue up the log message and pulse the writing thread
                        _logger.Enqueue(new Entry(location, (count == 0 ? dateAndTime : SPACES) + line + "\r\n"));

                        Monitor.PulseAll(_logger);
                    }
                }
            }

        }
        catch (Exception ex)
        {
            EventViewer.Log(APP_NAME + " " + ex.ToString());
        }
    }

    /// <summary>
    /// The thread is a background thread, so it does not keep the process alive on shutdown.
    /// </summary>
    private static void Start()
    {
        new Thread(LogMessagesThreadProc) {IsBackground = true}.Start();
    }

    /// <summary>
    /// Runs forever, draining the queue entry by entry and then waiting for a pulse from Log. An
    /// exception is sent to the event log and the loop continues.
    /// </summary>
    public static void LogMessagesThreadProc()
    {
        while (true)
        {
            try
            {
                if (_logger.Count > 0)
                {
                    while (_logger.Count > 0)
                    {
                        lock (_logger)
                        {
                            if (_logger.Peek() == null)
                            {
                                break;
                            }

                            Entry entry = _logger.Dequeue();

                            FileInfo file = new FileInfo(entry.Filename);

                            if (file.Exists)
                            {
                                // Before an append would take the file past FILE_SIZE, its whole
                                // content is moved into a same-named file in a Backups subfolder.
                                // The current file is deleted, so this entry starts a fresh file.
                                if (file.Length + entry.Message.Length > FILE_SIZE)
                                {
                                    // archive it
                                    string backupPath = Path.Combine(file.Directory.FullName, "Backups");

                                    if (!Directory.Exists(backupPath))
                                    {
                                        Directory.CreateDirectory(backupPath);
                                    }

                                    string backupFilename = Path.Combine(backupPath, file.Name);

                                    FileInfo backup = new FileInfo(backupFilename);

                                    string fileContent = File.ReadAllText(file.FullName);

                                    if (backup.Exists)
                                    {
                                        // let's check if it has grown too big (each file should be about 5MB at max)
                                        long total = backup.Length + fileContent.Length;

                                        // The backup is capped near 5 * 1024 * 1024 = 5,242,880.
                                        // For example, a 5,000,000 backup plus 400,000 new
                                        // characters gives extra = 157,120, which is dropped from
                                        // the front of the backup.
                                        long extra = total - 5242880;

                                        if (extra > 0)
                                        {
                                            // first read up all the data
                                            string fileData = File.ReadAllText(backupFilename);

                                            // The front is only cut when extra is shorter than the
                                            // backup. After the cut, the partial line up to the
                                            // next "\r\n" is removed too, so the backup starts on
                                            // a whole line.
                                            if (extra < fileData.Length) fileData = fileData.Substring((int) extra);

                                            // find end of first line
                                            int kill = fileData.IndexOf("\r\n");

                                            if (kill != -1) kill += 2;
                                            else kill = 0;

                                            // rewrite minus first line
                                            File.WriteAllText(backupFilename, fileData.Substring(kill));
                                        }
                                    }

                                    File.AppendAllText(backupFilename, fileContent);

                                    file.Delete();
                                }
                            }

                            File.AppendAllText(entry.Filename, entry.Message);

                            LogEntries += 1;

                            if (!EntriesByFile.ContainsKey(entry.Filename))
                            {
                                EntriesByFile[entry.Filename] = 0;
                            }

                            EntriesByFile[entry.Filename] += 1;

                            // When entries arrive after an idle gap, the schedule catches up in
                            // 30-second steps, so several consecutive entries can each rewrite the
                            // statistics file.
                            if (DateTime.Now > NextLogEntryTime)
                            {
                                NextLogEntryTime = NextLogEntryTime.AddSeconds(30);

                                string LogLogPath = Path.Combine(LOG_LOCATION, APP_NAME + "_" + "FileLogger.log");

                                TimeSpan timePassed = DateTime.Now - LogStartTime;

                                // For example, 600 entries over 2 minutes gives 300 entries per
                                // minute.
                                double entriesPerMinute = LogEntries / timePassed.TotalMinutes;

                                File.WriteAllText(LogLogPath, DateTime.Now.ToString() + "\r\n" +
                                                              "Total entries: " + LogEntries +
                                                              ", Elapsed Time: " + timePassed +
                                                              ", Entries Per Minute: " + entriesPerMinute + "\r\n");

                                var list = EntriesByFile.ToList();

                                // Files are sorted by descending entry count, so the busiest file
                                // is listed first.
                                list.Sort((firstPair, nextPair) =>
                                {
                                    return nextPair.Value.CompareTo(firstPair.Value);
                                }
                                    );

                                foreach (KeyValuePair<string, int> pair in list)
                                {
                                    File.AppendAllText(LogLogPath, "   " + pair.Key + ": " + pair.Value + "\r\n");
                                }
                            }
                        }
                    }
                }

                // The count is checked again under the lock before waiting. A pulse sent between
                // the drain and this point would otherwise be missed, and the thread would sleep
                // with entries still queued.
                lock (_logger)
                {
                    if (_logger.Count == 0)
                    {
                        Monitor.Wait(_logger);
                    }
                }
            }
            catch (Exception ex)
            {
                EventViewer.Log(ex.ToString(), EventLogEntryType.Error);
            }
        }
    }
}
