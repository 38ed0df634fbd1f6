/*
 * Reads app settings from a named config file beside the assembly: Change opens it into shared
 * static state, which GetAppSetting then queries.
 */
using System.Configuration;
using System.IO;

public class AppConfig
{
    private static Configuration _configuration;

    public static void Change(string fileName)
    {
        ExeConfigurationFileMap map = new ExeConfigurationFileMap();
        map.ExeConfigFilename = Path.Combine(Path.GetDirectoryName(typeof(AppConfig).Assembly.Location), fileName);   // beside the exe
        _configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
    }

    public static string GetAppSetting(string key, string defaultValue)
    {
        // defaultValue comes back if Change was never called or the key is absent.
        KeyValueConfigurationElement setting = _configuration == null ? null : _configuration.AppSettings.Settings[key];

        return setting == null ? defaultValue : setting.Value;
    }
}
