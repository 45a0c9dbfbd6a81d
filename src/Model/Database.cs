/*
 * Connection target and progress status of one database; each new instance starts in the
 * AGUARDANDO status.
 */
namespace Installer.Model
{
    public class Database
    {
        public string Name { get; set; }
        public string Host { get; set; }
        public string Port { get; set; }
        public STATUS_DB Status { get; set; }

        public Database()
        {
            Status = STATUS_DB.AGUARDANDO;
        }
    }
}
