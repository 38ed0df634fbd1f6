/*
 * Checks FileLogger and AppConfig using config files written by App.UseConfig. Config is
 * process-wide, so tests that change the level restore debug in a finally block. One test checks
 * level filtering, the copy of errors to a separate file, and the move of a full file into
 * Backups. Another starts the program in its own process with a logFileSize that is not a number,
 * and a third checks GetAppSetting's fallback.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

public class FileLoggerTests
{
    [Fact]
    public void LogsAreFilteredByLevelErrorsCopiedAndFullFilesMovedToBackups()
    {
        // At warn, Info lines are dropped while Warn and Error lines are written.
        App.UseConfig("warn");
        try
        {
            string logs = AppConfig.GetAppSetting("logLocation", null);
            string name = Assembly.GetEntryAssembly().GetName().Name;
            string file = Path.Combine(logs, name + "_Show.log"), backup = Path.Combine(logs, "Backups", name + "_Show.log");
            FileLogger.Info("Show", "lamp warming");
            FileLogger.Warn("Show", "lamp hot");
            FileLogger.Error("Show", "lamp failed");
            // The message has logFileSize × 1024 characters, for example 1024 × 1024 = 1,048,576
            // x's, which fills the file and makes the logger move it to Backups.
            FileLogger.Warn("Show", new string('x', int.Parse(AppConfig.GetAppSetting("logFileSize", null)) * 1024));
            App.Until(() => File.Exists(backup) && File.Exists(file) && File.ReadAllText(file).Contains("xxx"));
            // The lines written before the move sit in the backup, not in the new file.
            Assert.DoesNotContain("lamp hot", File.ReadAllText(file));
            string moved = File.ReadAllText(backup);
            Assert.Contains("WARN    lamp hot", moved);
            // Errors are marked with "!!!" and are also copied to _Error.log.
            Assert.Contains("ERROR   !!! lamp failed", moved);
            Assert.DoesNotContain("lamp warming", moved);
            Assert.Contains("!!! lamp failed", File.ReadAllText(Path.Combine(logs, name + "_Error.log")));
        }
        finally
        {
            App.UseConfig("debug");
        }
    }

    [Fact]
    public void TheProgramStillLogsWhenTheFileSizeSettingIsNoNumber()
    {
        string bin = Path.GetDirectoryName(typeof(AppConfig).Assembly.Location);
        // The program runs from its own folder and process, because FileLogger in this process
        // keeps the first logFileSize it read.
        string folder = Directory.CreateDirectory(Path.Combine(App.Home, "sized")).FullName, logs = Path.Combine(folder, "Logs");
        string log = Path.Combine(logs, "EventManager.log");
        foreach (string file in new[] { "EventManager.exe", "FileLogger.dll", "Newtonsoft.Json.dll" })
            File.Copy(Path.Combine(bin, file), Path.Combine(folder, file), true);
        // The shipped config gets the logs moved into the folder and its "1024" size replaced with
        // "1 MB".
        File.WriteAllText(Path.Combine(folder, "eventmanager.config"), File.ReadAllText(Path.Combine(bin, "eventmanager.config"))
            .Replace(@"C:\EVRARIA\EventManager\Logs", logs).Replace("\"1024\"", "\"1 MB\""));
        using (Process program = Process.Start(new ProcessStartInfo("mono", "EventManager.exe") { WorkingDirectory = folder, UseShellExecute = false }))
        {
            try
            {
                App.Until(() => File.Exists(log) && File.ReadAllText(log).Contains("Starting Event Manager"));
            }
            finally
            {
                // Killing in finally keeps the program from outliving a failed wait.
                program.Kill();
            }
        }
    }

    [Fact]
    public void SettingsFallBackToTheDefaultWithoutTheFileOrTheKey()
    {
        try
        {
            App.UseConfig("info");
            Assert.Equal("info", AppConfig.GetAppSetting("logLevel", "fallback"));
            Assert.Equal("fallback", AppConfig.GetAppSetting("noSuchKey", "fallback"));
            // With a config file that is absent, every key falls back to the default given.
            AppConfig.Change("absent.config");
            Assert.Equal("fallback", AppConfig.GetAppSetting("logLevel", "fallback"));
        }
        finally
        {
            App.UseConfig("debug");
        }
    }
}
