namespace Installer.Dto
{
    public class SettingsDto
    {
        public string version { get; set; }
        public string minBackup { get; set; }
        public string minUpdater { get; set; }

        /// <summary>
        /// Used when the published settings can't be read: no new installer version and no
        /// minimum version for Mellevia Backup or the Updater.
        /// </summary>
        public void UseDefault()
        {
            version = "0.0.0.0";
            minBackup = "0.0";
            minUpdater = "0.0";
        }
    }
}
