/*
 * Plain holder of one size value, stored as a 64-bit long.
 */
namespace Installer.Dto
{
    public class BackupStorageDto
    {
        public long size { get; set; }
    }
}
