/*
 * Plain data holder with one string property, key, and no behavior.
 */
namespace Installer.Dto
{
    public class BackupCloudFileDto
    {
        public string key { get; set; }
    }
}
