/*
 * Holds the PostgreSQL connection the installer works with, and checks, starts or restores against
 * it. Connection starts at the default constants and ModalDatabaseConnection changes it in place.
 * So TryConnect, the default-base arguments and Restore each read whatever Connection holds when
 * they are called. Progress goes out through OnPostgresStatus, and the invokes are skipped when
 * nobody subscribes. When a connection fails, or the service can't be found or started, the error
 * is logged and the method returns false instead of throwing.
 */
using Installer.Dto;
using Installer.Events;
using Installer.Model;
using Npgsql;
using NLog;
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace Installer.Services
{
    public class DatabaseService
    {
        private static readonly ILogger logger = LoggerService.GetLogger<DatabaseService>();

        // The connection of the PostgreSQL that the installer sets up.
        public const String DEFAULT_HOST = "localhost";
        public const int DEFAULT_PORT = 5432;
        public const String DEFAULT_USER = "postgres";
        public const String DEFAULT_PASSWORD = "postgres";

        public event DatabaseStatusHandler OnPostgresStatus;

        /// <summary>
        /// Starts at the defaults; ModalDatabaseConnection changes it.
        /// </summary>
        public DatabaseConnection Connection { get; } = new DatabaseConnection()
        {
            host = DEFAULT_HOST,
            port = DEFAULT_PORT,
            user = DEFAULT_USER,
            password = DEFAULT_PASSWORD
        };

        public async Task<bool> TryConnect()
        {
            OnPostgresStatus?.Invoke(STATUS_DB.AGUARDANDO, "Conectando ao banco de dados");

            // Connects to the postgres maintenance database instead of any line's database;
            // Timeout is in seconds.
            var builder = new NpgsqlConnectionStringBuilder()
            {
                Host = Connection.host,
                Port = Connection.port,
                Username = Connection.user,
                Password = Connection.password,
                Database = "postgres",
                Timeout = 10
            };

            try
            {
                using (var conn = new NpgsqlConnection(builder.ConnectionString))
                {
                    // Opening the connection is the whole check, and the using block closes it as
                    // soon as true is returned.
                    await conn.OpenAsync();
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Não foi possível conectar ao PostgreSQL em {Connection.host}:{Connection.port}");
                return false;
            }
        }

        public bool TryFoundAndStartPostgresService()
        {
            try
            {
                // Takes the first service whose name starts with postgresql, ignoring case; when
                // several are installed, whichever GetServices lists first is the one used.
                var service = ServiceController.GetServices()
                    .FirstOrDefault(s => s.ServiceName.StartsWith("postgresql", StringComparison.OrdinalIgnoreCase));

                if (service == null)
                    return false;

                OnPostgresStatus?.Invoke(STATUS_DB.INSTALANDO, "Iniciando o serviço do PostgreSQL");
                if (service.Status != ServiceControllerStatus.Running)
                {
                    service.Start();
                    // WaitForStatus throws once 60 seconds pass without reaching Running, and the
                    // catch turns that into false.
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
                }

                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Falha ao localizar ou iniciar o serviço do PostgreSQL");
                return false;
            }
        }

        /// <summary>
        /// Silent arguments of the default-base setup: the line's database and the connection.
        /// </summary>
        public String ConfigureDefaultDatabaseParams(String linha)
        {
            // Reads the current Connection, so after ModalDatabaseConnection these arguments carry
            // the host, port and credentials the user entered.
            return $"/VERYSILENT /SUPPRESSMSGBOXES /DATABASE=\"{LINHAS.DEFAULT_DATABASES[linha]}\" " +
                   $"/HOST=\"{Connection.host}\" /PORT=\"{Connection.port}\" " +
                   $"/USER=\"{Connection.user}\" /PASSWORD=\"{Connection.password}\"";
        }

        public Task<bool> Restore(String crm, RestoreInfo restoreInfo, DatabaseStatusHandler onStatus)
        {
            // Copies the connection into a new object with the backup's database name, which
            // leaves Connection itself without a dbname.
            var dbConnection = new DatabaseConnection()
            {
                dbname = restoreInfo.Backup.Database,
                host = Connection.host,
                port = Connection.port,
                user = Connection.user,
                password = Connection.password
            };

            // A new BackupService is created for each restore, and its task is returned as it is,
            // without being awaited here.
            return new BackupService().Restore(crm, restoreInfo.Backup.FullPath, dbConnection, restoreInfo.Type, onStatus);
        }
    }
}
