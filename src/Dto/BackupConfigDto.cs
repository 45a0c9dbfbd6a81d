/*
 * Holds a database name, set through the constructor and still settable.
 */
namespace Installer.Dto
{
    public class BackupConfigDto
    {
        public string database { get; set; }

        public BackupConfigDto(string database)
        {
            this.database = database;
        }
    }
}
