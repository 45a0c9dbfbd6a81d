/*
 * Restore choice for one system line: Restore stays null until decided, and Clear drops the
 * decision and the chosen backup but keeps the line and Type.
 */
namespace Installer.Model
{
    public class RestoreInfo
    {
        public string LinhaSistema { get; set; }
        public bool? Restore { get; set; }
        public RestoreType Type { get; set; }
        public Backup Backup { get; set; }

        public RestoreInfo(string linha)
        {
            LinhaSistema = linha;
        }

        public void Clear()
        {
            Restore = null;
            Backup = null;
        }
    }
}
