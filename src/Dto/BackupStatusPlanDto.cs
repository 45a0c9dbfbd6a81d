/*
 * Plain holder of one boolean flag, active, false by default.
 */
namespace Installer.Dto
{
    public class BackupStatusPlanDto
    {
        public bool active { get; set; }
    }
}
