using System.IO;
using System.Reflection;
using Xunit;

public class FileLoggerTests
{
    [Fact]
    public void LogsAreFilteredByLevelErrorsCopiedAndFullFilesMovedToBackups()
    {
        App.UseConfig("warn");
        try
        {
            string logs = AppConfig.GetAppSetting("logLocation", null);
            string name = Assembly.GetEntryAssembly().GetName().Name;
            string file = Path.Combine(logs, name + "_Show.log"), backup = Path.Combine(logs, "Backups", name + "_Show.log");
            FileLogger.Info("Show", "lamp warming");
            FileLogger.Warn("Show", "lamp hot");
            FileLogger.Error("Show", "lamp failed");
            FileLogger.Warn("Show", new string('x', int.Parse(AppConfig.GetAppSetting("logFileSize", null)) * 1024));
            App.Until(() => File.Exists(backup) && File.Exists(file) && File.ReadAllText(file).Contains("xxx"));
            Assert.DoesNotContain("lamp hot", File.ReadAllText(file));
            string moved = File.ReadAllText(backup);
            Assert.Contains("WARN    lamp hot", moved);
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
    public void SettingsFallBackToTheDefaultWithoutTheFileOrTheKey()
    {
        try
        {
            App.UseConfig("info");
            Assert.Equal("info", AppConfig.GetAppSetting("logLevel", "fallback"));
            Assert.Equal("fallback", AppConfig.GetAppSetting("noSuchKey", "fallback"));
            AppConfig.Change("absent.config");
            Assert.Equal("fallback", AppConfig.GetAppSetting("logLevel", "fallback"));
        }
        finally
        {
            App.UseConfig("debug");
        }
    }
}
