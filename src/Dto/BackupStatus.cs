/*
 * Plain holder of a single version string and nothing else.
 */
namespace Installer.Dto
{
    public class BackupStatus
    {
        public string version { get; set; }
    }
}
