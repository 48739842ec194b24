/*
 * Builds the per-user file and folder paths under the local application data folder. A shared
 * LanvoRo root holds the About, Language, donate and all-access license files for every app. A
 * folder named after the config's AppName holds this app's logs, sort settings and assistant JSON
 * files. Every property recomputes its path on each read, and nothing here creates folders or
 * files.
 */
using System;
using System.IO;

namespace LanvoRo.ThisApp
{
    public class AppPaths
    {
        private const string AccessProLic = "LanvoRoAllAccessKey.json";
        private const string DonateFileName = "Donate.json";
        private const string RateUsFileName = "rateus.json";
        private const string LanguageFileName = "language.json";
        private readonly AppConfigBase _config;

        public AppPaths(AppConfigBase config)
        {
            _config = config;
        }

        public string LocalAppDataPath => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        public string LanvoRoPath => Path.Combine(LocalAppDataPath, "LanvoRo");
        public string AboutPath => Path.Combine(LanvoRoPath, "About");
        public string LanguagePath => Path.Combine(LanvoRoPath, "Language");
        /// <summary>
        /// For an AppName of Tools this is &lt;LocalAppData&gt;\LanvoRo\Tools, and RateUsFilePath,
        /// LogPath, SortSettingsPath, LogFilePath, SheetAssistant and ViewAssistant all sit inside
        /// it.
        /// </summary>
        public string AppFolderPath => Path.Combine(LanvoRoPath, _config.AppName);
        public string DonateFolderPath => Path.Combine(AboutPath, "Donate Apps");
        public string RateUsFilePath => Path.Combine(AppFolderPath, RateUsFileName);
        public string LanguageFilePath => Path.Combine(LanguagePath, LanguageFileName);
        public string DonateFilePath => Path.Combine(DonateFolderPath, DonateFileName);
        public string LogPath => Path.Combine(AppFolderPath, "Logs");
        public string SortSettingsPath => Path.Combine(AppFolderPath, "sort_settings.json");
        public string LogFilePath => FilePath("LanvoRoLog.txt");
        public string LicenseFolderPath => Path.Combine(AboutPath, "AllAccess");
        public string AccessLicenseLsFilePath => Path.Combine(LicenseFolderPath, AccessProLic);

        private string FilePath(string fileName)
        {
            return Path.Combine(AppFolderPath, fileName);
        }

        public string SheetAssistant => FilePath("sheetassistant.json");
        public string ViewAssistant => FilePath("viewassistant.json");
    }
}
