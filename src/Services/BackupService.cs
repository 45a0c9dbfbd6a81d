using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using Installer.Exceptions;
using Installer.Dto;
using Installer.Events;
using System.Net.WebSockets;
using System.Threading;
using NLog;
using Installer.Model;


namespace Installer.Services
{
    public class BackupService
    {
        private static NLog.ILogger logger = LoggerService.GetLogger<BackupService>();

        /// <summary>
        /// Set only when the restore POST fails; the socket loop then closes on the next message,
        /// and a later END is not reported as success.
        /// </summary>
        private bool forceCloseSocket = false;
        /// <summary>
        /// Cancelled together with forceCloseSocket so a ReceiveAsync blocked in WatchRestoreSocket
        /// stops waiting; it is created once per instance and never replaced.
        /// </summary>
        private readonly CancellationTokenSource restoreCancel = new CancellationTokenSource();
        /// <summary>
        /// Plan cache keyed by crm, static so every instance sees the same entries; only GetPlan
        /// reads and writes it.
        /// </summary>
        private static Dictionary<string, BackupStorageDto> storage = new Dictionary<string, BackupStorageDto>();

        /// <summary>
        /// Builds the one-entry map under key "crm" that the local-service and cloud-file calls
        /// here pass with their requests.
        /// </summary>
        private static Dictionary<string, string> DictCRM(string crm)
        {
            var dictionary = new Dictionary<string, string>();
            dictionary.Add("crm", crm);
            return dictionary;
        }

        public List<Backup> GetCloudBackupFiles(string crm)
        {
            try
            {
                // A null or malformed response fails during deserialization or filtering and is
                // rewrapped by the general catch below.
                var response = Classes.Requests.Get($"{Utils.GetMSInstallerUrl()}/api/client/cloudfiles", DictCRM(crm), null);
                var files = JsonConvert.DeserializeObject<List<BackupCloudFileDto>>(response);
                return FilterBackupsFromList(files);
            }
            catch (WebException webExec)
            {
                var message = "Não foi obter os arquivos de backups da nuvem.";
                var res = (HttpWebResponse)webExec.Response;

                // For 404 and 400 the response body replaces the generic message, so the caller
                // sees the API's own explanation; other statuses, or no response, keep the generic
                // text.
                if ((res != null && res.StatusCode == HttpStatusCode.NotFound)
                   || (res != null && res.StatusCode == HttpStatusCode.BadRequest))
                    message = Classes.Requests.ReadBody(res);
                throw new APIComunicationException(message);
            }
            catch (Exception exec)
            {
                throw new APIComunicationException(exec.Message);
            }
        }

        /// <summary>
        /// Keeps only keys ending in "postgres.bcir" or ".bkp", turns each into a cloud Backup, and
        /// sorts the result newest first.
        /// </summary>
        private List<Backup> FilterBackupsFromList(List<BackupCloudFileDto> cloudFiles)
        {
            var listBackups = cloudFiles
               .FindAll(a => a.key.EndsWith("postgres.bcir") || a.key.EndsWith(".bkp"))
               .ConvertAll(a => Model.Backup.CreateCloud(a.key));

            // The arguments are swapped (b before a) so the order is descending: a backup with a
            // later Date sorts before an earlier one.
            listBackups.Sort((a, b) => DateTime.Compare(b.Date, a.Date));
            return listBackups;
        }

        /// <summary>
        /// Called only after a successful restore, to register the encrypted connection as the
        /// service's database config; it blocks on the POST, and any failure is only logged, so the
        /// restore result is unaffected.
        /// </summary>
        private void SaveConfigDatabase(string crm, string dbConnection)
        {
            try
            {
                var jsonBody = new BackupConfigDto(dbConnection);
                var json = JsonConvert.SerializeObject(jsonBody);
                Classes.Requests.PostAsync("http://127.0.0.1:8768/v1/configs", json, DictCRM(crm)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Erro ao salvar as configurações da base no Mellevia Backup");
            }
        }

        /// <summary>
        /// Returns the service's info as BackupStatus, or null when the service cannot be reached
        /// or its reply cannot be parsed; NeedInstall treats null as needing installation.
        /// </summary>
        public BackupStatus LocalServiceInstalled()
        {
            try
            {
                var resp = Classes.Requests.Get($"http://127.0.0.1:8768/v1/info", null, null);
                return JsonConvert.DeserializeObject<BackupStatus>(resp);
            }
            catch (WebException ex)
            {
                var message = "Serviço do Mellevia Backup não está instalado ou não está ativo.";
                HttpWebResponse res = (HttpWebResponse)ex.Response;
                // When there is an HTTP response, its body replaces the not-installed message in
                // the log.
                if (res != null)
                    message = Classes.Requests.ReadBody(res);
                logger.Error(ex, message);
                return null;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Erro ao tentar localizar o serviço do Mellevia Backup");
                return null;
            }
        }

        /// <summary>
        /// Runs concurrently with WatchRestoreSocket. On failure it sets forceCloseSocket and
        /// cancels restoreCancel before rethrowing, so the socket loop does not wait forever for
        /// messages that will not come.
        /// </summary>
        private async Task<string> ExecutePostRestore(string json, string crm)
        {
            try
            {
                var resultPost = await Classes.Requests.PostAsync($"http://127.0.0.1:8768/v1/restore", json, DictCRM(crm));
                logger.Info(resultPost);
                return resultPost;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Erro no processo de restauração do Mellevia Backup");
                forceCloseSocket = true;
                restoreCancel.Cancel();
                throw new BackupServiceComunicationException(ex.Message);
            }
        }

        public async Task<bool> Restore(String crm, String bkpFile, DatabaseConnection dbConnection, RestoreType restoreType, DatabaseStatusHandler onChangeStatus)
        {
            logger.Info($@"Iniciando restore:
                crm: {crm}
                bkpFile: {bkpFile}
                restoreType: ${restoreType}
            ");

            bool isCloudType = restoreType == RestoreType.CLOUD;
            // Cloud restores first wait for an active plan; this call sits outside the try, so its
            // BackupServiceComunicationException reaches the caller instead of becoming false.
            if (isCloudType) await WaitServicePlanActive(crm);

            try
            {
                // The connection is sent only as the AES-encrypted Base64 string from
                // EncryptConnection, both here and later in SaveConfigDatabase.
                var dbConn = EncryptConnection(dbConnection);
                var operationBody = new
                {
                    crm = crm,
                    backup = bkpFile,
                    user = WindowsIdentity.GetCurrent().Name,
                    operacao = new { type = "postgresql", option = "default", database = dbConn }
                };
                string json = JsonConvert.SerializeObject(operationBody);

                // Not awaited: the POST may finish only when the restore ends, and progress has to
                // be read from the socket meanwhile.
                var task = ExecutePostRestore(json, crm);
                var restoreResult = await WatchRestoreSocket(isCloudType, onChangeStatus);

                if (restoreResult) SaveConfigDatabase(crm, dbConn);
                // If the socket reported failure and the POST has already faulted, its
                // AggregateException is thrown; since it is neither a WebException nor a
                // BackupRestoreException, it lands in the general catch, is logged and yields
                // false.
                if (!restoreResult && task.IsCompleted && task.IsFaulted) throw task.Exception;

                return restoreResult;
            }
            catch (WebException webEx)
            {
                var response = (HttpWebResponse)webEx.Response;
                if (response != null)
                {
                    var resMessage = Classes.Requests.ReadBody(response);
                    logger.Error($"Mellevia Backup retornou erro na chamada do restore para o banco {dbConnection.dbname} - {bkpFile}");
                    logger.Error($"{response.StatusCode} - {resMessage}");
                    logger.Error("Tente realizar o restore pela interface padrão do Mellevia Backup");
                }

                return false;
            }
            catch (BackupRestoreException restoreEx)
            {
                // Rethrown so an error message reported by the service reaches the caller rather
                // than collapsing to false.
                throw restoreEx;
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Falha na execução do restore da base {dbConnection.dbname} - {bkpFile}");
                return false;
            }

        }

        /// <summary>
        /// Makes up to three tries, ten seconds apart, to find a plan with size above zero; once
        /// one is found, a GET on /v1/info checks that the service answers. Any exception counts as
        /// a failed try. The delay also follows the last try, so giving up takes about 30 seconds
        /// before the throw.
        /// </summary>
        private async Task WaitServicePlanActive(string crm)
        {
            const int totalRetry = 3;
            for (int retry = 0; retry < totalRetry; retry++)
            {

                try
                {
                    var storagePlan = GetPlan(crm);
                    if(storagePlan != null && storagePlan.size > 0)
                    {
                        Classes.Requests.Get("http://127.0.0.1:8768/v1/info", null, null);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, $"Falha ao obter plano do cliente {crm} no service do Mellevia Backup");
                }

               await Task.Delay(10000);
            }

            throw new BackupServiceComunicationException($"Plano na nuvem do cliente {crm} não foi identificado pelo Mellevia Backup.");
        }

        /// <summary>
        /// Handles backup-restore-v2 data: a JSON object whose message, when status is CONTINUE, is
        /// itself JSON carrying the percent passed to onChangeStatus. The raw status is returned
        /// for WatchRestoreSocket to act on.
        /// </summary>
        private string ProgressRestoreBackup(string data, DatabaseStatusHandler onChangeStatus)
        {
            var socketMessageData = JsonConvert.DeserializeObject<SocketMessageDataDto>(data);
            logger.Info($"{socketMessageData.status} {socketMessageData.message}");

            if (socketMessageData.status == "CONTINUE")
            {
                var socketProgress = JsonConvert.DeserializeObject<SocketProgressDto>(socketMessageData.message);
                onChangeStatus(STATUS_DB.BAIXANDO, $"{socketProgress.percent}% Restaurando backup", socketProgress.percent);
            }

            return socketMessageData.status;
        }

        /// <summary>
        /// Handles backup-automatic data shaped as "status;name;json". For START, CONTINUE or END,
        /// the third field's JSON supplies the percent, and a non-empty fail aborts with
        /// BackupRestoreException. Data with fewer than three fields throws
        /// IndexOutOfRangeException, which the socket loop logs and skips.
        /// </summary>
        private string ProgressDownloadBackup(string data, DatabaseStatusHandler onChangeStatus)
        {
            var dataInfo = data.Split(';');
            var status = dataInfo[0];

            if (status == "START" || status == "CONTINUE" || status == "END")
            {
                var socketProgress = JsonConvert.DeserializeObject<SocketProgressDto>(dataInfo[2]);
                if (!string.IsNullOrEmpty(socketProgress.fail))
                    throw new BackupRestoreException(socketProgress.fail);

                logger.Info($"{status} - {dataInfo[1]} {socketProgress.percent}");
                onChangeStatus(STATUS_DB.BAIXANDO, $"{socketProgress.percent}% Baixando backup", socketProgress.percent);
            }

            return status;
        }

        /// <summary>
        /// Handles the backup-restore channel, whose data must have exactly four ';' fields. For
        /// example, "a;b;c" gives ERROR, which ends the watch. A fourth field containing "[Erro]"
        /// has that prefix removed, its JSON parsed and its message thrown.
        /// </summary>
        private string StatusByChannelBackupRestore(SocketMessageDto info)
        {
            var infoData = info.data.Split(';');
            if (infoData.Length != 4) return "ERROR";

            if (infoData[3].IndexOf("[Erro]") != -1)
            {
                var messageError = infoData[3].Replace("[Erro] ", "");
                SocketMessageDataDto messsageDetails = JsonConvert.DeserializeObject<SocketMessageDataDto>(messageError);
                throw new BackupRestoreException(messsageDetails.message);
            }

            return "CONTINUE";
        }

        /// <summary>
        /// Reads messages until a final status or closure, processing only the channels relevant to
        /// the restore type. Other messages and parse errors are skipped, with parse errors logged.
        /// It returns true only for END on backup-restore-v2 without a forced close, returns false
        /// on ERROR, and throws if the socket closes before either.
        /// </summary>
        private async Task<bool> WatchRestoreSocket(bool isCloudType, DatabaseStatusHandler onChangeStatus)
        {
            using (var ws = GetSocketClient())
            {

                await SystemClientWebSocket.ConnectAsync(ws, new Uri("ws://127.0.0.1:9257"), CancellationToken.None);

                ArraySegment<byte> buffer = new ArraySegment<byte>(new byte[4096]);

                while (ws.State == WebSocketState.Open)
                {
                    var memoryStream = new MemoryStream();
                    WebSocketReceiveResult result;
                    // Fragments are appended until EndOfMessage, so payloads larger than the
                    // 4096-byte buffer are read whole.
                    do
                    {
                        result = await ws.ReceiveAsync(buffer, restoreCancel.Token);
                        memoryStream.Write(buffer.Array, buffer.Offset, result.Count);
                    } while (!result.EndOfMessage);

                    // After closing, the loop condition fails and the method reaches the
                    // early-close exception below.
                    if (result.MessageType == WebSocketMessageType.Close || forceCloseSocket)
                    {
                        await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                        continue;
                    }

                    try
                    {
                        string json = Encoding.UTF8.GetString(memoryStream.ToArray());
                        SocketMessageDto info = JsonConvert.DeserializeObject<SocketMessageDto>(json);

                        var channelRestore = info.channel == "backup-restore";
                        var channelRestoreV2 = info.channel == "backup-restore-v2";
                        var channelBkpAutomatic = info.channel == "backup-automatic";

                        // Local restores accept the two restore channels; cloud restores also
                        // accept backup-automatic, which carries the download progress.
                        if ((!isCloudType && !channelRestore && !channelRestoreV2) ||
                            isCloudType && !channelRestoreV2 && !channelRestore && !channelBkpAutomatic)
                            continue;

                        var status = "";
                        if (channelBkpAutomatic)
                            status = ProgressDownloadBackup(info.data, onChangeStatus);
                        else if (channelRestoreV2)
                            status = ProgressRestoreBackup(info.data, onChangeStatus);
                        else
                            status = StatusByChannelBackupRestore(info);

                        // && binds before ||, so ERROR from any handler ends the watch, while END
                        // ends it only on backup-restore-v2; an END from the download stage lets
                        // the loop continue into the restore stage.
                        if (status == "ERROR" || status == "END" && channelRestoreV2)
                        {
                            await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                            return status == "END" && !forceCloseSocket;
                        }
                    }
                    catch (BackupRestoreException restoreError)
                    {
                        // Rethrown so the general catch below does not swallow a failure reported
                        // by the service.
                        throw restoreError;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Falha na leitura do websocket no restore via Mellevia Backup");
                    }
                }

                throw new BackupServiceComunicationException("Socket fechado antecipadamente");
            }
        }

        /// <summary>
        /// A version above 6.1 (Windows 8 and later) gets the framework ClientWebSocket; older
        /// systems get the managed implementation, because the built-in client is not supported
        /// there.
        /// </summary>
        private WebSocket GetSocketClient()
        {
            Version v = Environment.OSVersion.Version;
            if (v.Major > 6 || (v.Major == 6 && v.Minor > 1))
                return new ClientWebSocket();

            return new System.Net.WebSockets.Managed.ClientWebSocket();
        }

        /// <summary>
        /// Serializes the whole connection to JSON and encrypts it with AES in ECB mode under a
        /// fixed key, returning Base64.
        /// </summary>
        private string EncryptConnection(DatabaseConnection dbconn)
        {
            var json = JsonConvert.SerializeObject(dbconn);

            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes("PLACEHOLDER_KEY1");
                aesAlg.Mode = CipherMode.ECB;
                aesAlg.BlockSize = 128;

                var encryptor = aesAlg.CreateEncryptor();
                string result;

                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(json);
                        }
                        // Read after the StreamWriter is disposed; disposing it also closes the
                        // CryptoStream, which writes the final padded block, and reading earlier
                        // would drop that block.
                        result = Convert.ToBase64String(msEncrypt.ToArray());
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Never installs in the cloud environment; otherwise an unreachable service means install,
        /// and a reachable one has its version compared with settings.minBackup.
        /// </summary>
        public bool NeedInstall(string crm)
        {
            if (Utils.IsEnvMelleviaCloud())
                return false;

            var settings = SettingsService.GetSettings();
            var status = LocalServiceInstalled();
            if (status == null) return true;
            // The result is discarded; the call fills the plan cache for this crm.
            GetPlan(crm);
            // Hyphens become dots before the comparison, so "2-1-0" becomes "2.1.0".
            status.version = status.version.Replace("-", ".");
            logger.Info($"Mellevia Backup -> versao instalada {status.version}, versão liberada {settings.minBackup}");
            return Utils.VersionIsGreater(settings.minBackup, status.version);
        }

        /// <summary>
        /// Returns the cached plan when its size is above zero; otherwise it asks the service and
        /// caches whatever comes back, even a plan with size zero. On a request failure it returns
        /// the earlier cached entry, or null if there was none.
        /// </summary>
        public static BackupStorageDto GetPlan(string crm)
        {
            // Only an active plan is kept, so a plan still without size is asked for again.
            if (storage.TryGetValue(crm, out var plan) && plan?.size > 0) return plan;

            try
            {
                var resp = Classes.Requests.Get($"http://127.0.0.1:8768/v1/storage", null, DictCRM(crm));
                plan = storage[crm] = JsonConvert.DeserializeObject<BackupStorageDto>(resp);
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Erro ao consular o plano de armazenamento em nuvem do cliente {crm}");
            }

            return plan;
        }

        /// <summary>
        /// Asks the backup server directly rather than the local service; the result is not cached,
        /// and any failure gives null.
        /// </summary>
        public static BackupStatusPlanDto GetPlanFromAPI(string crm)
        {
            try
            {
                var response = Classes.Requests.Get($"{Utils.GetBackupServerUrl()}" +
                                                    $"/plan/status?crm={crm}", null, null);
                return JsonConvert.DeserializeObject<BackupStatusPlanDto>(response);
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Erro ao consular o plano de armazenamento em nuvem do cliente {crm} pela API");
            }
            return null;
        }
    }
}
