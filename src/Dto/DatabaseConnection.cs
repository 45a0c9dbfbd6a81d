/*
 * Connection settings that DatabaseService starts at its defaults and copies, adding a dbname, for
 * restores.
 */
namespace Installer.Dto
{
    public class DatabaseConnection
    {
        public string dbname { get; set; }
        public string host { get; set; }
        public int port { get; set; }
        public string user { get; set; }
        public string password { get; set; }
    }
}
