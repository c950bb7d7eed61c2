/*
 * Wraps the appSettings section of the program's own config file; each read or write opens the
 * file again through OpenConfig, so no Configuration object is kept between calls.
 */
using System;
using System.Configuration;

namespace nexus_eipo
{
    /// <summary>
    /// Reads and writes the program's appSettings in the config file beside the program
    /// (nexus_eipo.exe.config); every read sees what was last saved.
    /// </summary>
    internal static class ConfigSettings
    {
        private static Configuration OpenConfig()
        {
            return ConfigurationManager.OpenExeConfiguration(typeof(ConfigSettings).Assembly.Location);
        }

        internal static string ReadSetting(string sKey)
        {
            KeyValueConfigurationElement oSetting = OpenConfig().AppSettings.Settings[sKey];

            // A missing key is an error, not an empty value, so every key the program reads must
            // exist in the file.
            if (oSetting == null)
            {
                throw new Exception("Setting not found: " + sKey);
            }

            return oSetting.Value;
        }

        internal static void WriteSetting(string sKey, string sValue)
        {
            Configuration oConfig = OpenConfig();

            if (oConfig.AppSettings.Settings[sKey] == null)
            {
                oConfig.AppSettings.Settings.Add(sKey, sValue);
            }
            else
            {
                oConfig.AppSettings.Settings[sKey].Value = sValue;
            }

            // Modified mode writes only changed settings back.
            oConfig.Save(ConfigurationSaveMode.Modified);
        }
    }
}
