/*
 * Downloads installers for the selected product lines and reports each product's progress through
 * the OnProductsDownload event. Download handles lines and products one at a time and reuses a
 * cached file whose MD5 matches the product checksum. Otherwise it fetches the file, verifies it
 * again and then signals INSTALANDO with the file path. A failure is reported for that product
 * only, and the loop moves on to the next. Separate helpers fetch the Postgres setup and the
 * default database installer into the same download folder.
 */
using Installer.Classes;
using Installer.Events;
using Installer.Exceptions;
using Installer.Model;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Installer.Services
{
    public class DownloadService
    {
        private static readonly ILogger logger = LoggerService.GetLogger<DownloadService>();

        /// <summary>
        /// Taken from configuration at construction; every downloaded file is written directly
        /// under this folder.
        /// </summary>
        public readonly String DownloadPath;

        public event ProductDownloadHandler OnProductsDownload;

        public DownloadService()
        {
            DownloadPath = ConfiguracaoService.GetDirerorioDownloads();
        }

        /// <summary>
        /// Compares the lowercase hex MD5 from Utils.CalcularMD5 with Produto.Checksum by exact
        /// string equality; any read or hash error counts as invalid and is not rethrown.
        /// </summary>
        private static Boolean ChecksumIsValid(Produto produto, String filename)
        {
            try
            {
                var checksum = Utils.CalcularMD5(filename);
                return produto.Checksum == checksum;
            }
            catch (Exception e)
            {
                logger.Error(e, $"Erro ao calcular o MD5 do arquivo {filename}");
                return false;
            }
        }

        /// <summary>
        /// Reports speed in binary megabytes per second with two decimals: 52,428,800 bytes in
        /// 10,000 ms gives 50 MB / 10 s = 5.00 MB/s.
        /// </summary>
        private String DownloadSpeed(long fileSizeBytes, long downloadTimeMs)
        {
            try
            {
                var fileSizeMegabytes = fileSizeBytes / 1024.0 / 1024.0;
                var downloadTimeSeconds = downloadTimeMs / 1000.0;

                var downloadSpeed = fileSizeMegabytes / downloadTimeSeconds;
                return $"{downloadSpeed:F} MB/s";
            }
            catch (Exception e)
            {
                logger.Error(e, "Falha ao calcular velocidade de download");
                return "Não foi possível calcular";
            }
        }

        public async Task Download(List<LinhaProduto> linhas)
        {
            foreach (LinhaProduto linha in linhas)
            {
                foreach (Produto produto in linha.Members)
                {
                    // The event fires before any file check, so listeners see BAIXANDO even when
                    // the cached file is reused.
                    OnProductsDownload(STATUS.BAIXANDO, null, produto, linha.Name, null);

                    // The file is named after the version id, so a cached installer is reused only
                    // for that same version.
                    String fullPath = $@"{DownloadPath}\{produto.IdVersao}.exe";

                    try
                    {
                        // Download
                        if (File.Exists(fullPath) == false || ChecksumIsValid(produto, fullPath) == false)
                        {
                            logger.Info("Iniciado download do aplicativo " + produto.Name);

                            var watch = Stopwatch.StartNew();
                            await Requests.DownloadProduto(produto, linha.Name, fullPath, OnProductsDownload);
                            watch.Stop();

                            var downloadSpeed = DownloadSpeed(new FileInfo(fullPath).Length, watch.ElapsedMilliseconds);
                            logger.Info($"Download do aplicativo {produto.Name} concluído. Tempo: {watch.ElapsedMilliseconds}ms, velocidade média: {downloadSpeed}");

                            if (ChecksumIsValid(produto, fullPath) == false)
                                throw new ProductChecksumException($"O arquivo {fullPath} está com checksum inválido");
                        }

                        OnProductsDownload(STATUS.INSTALANDO, null, produto, linha.Name, fullPath);
                    }
                    catch (ProductChecksumException e)
                    {
                        logger.Error(e, "Arquivo corrompido");
                        OnProductsDownload(STATUS.FALHA, "Arquivo corrompido", produto, linha.Name, null);
                        // The corrupt file is removed so no bad installer is left in the download
                        // folder.
                        File.Delete(fullPath);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Falha ao realizar o download do aplicativo " + produto.Name);
                        // Other errors leave the file as it is, and the loop continues with the
                        // next product.
                        OnProductsDownload(STATUS.FALHA, "Erro no download", produto, linha.Name, null);
                    }
                }


            }

        }

        /// <summary>
        /// Always downloads, with no cached-file or checksum check here, picks the 64-bit or 32-bit
        /// setup by OS bitness and returns the saved path.
        /// </summary>
        public async Task<String> DownloadPostgres(DatabaseStatusHandler onStatus)
        {
            String url = Utils.GetPostgresUrl();
            url += Environment.Is64BitOperatingSystem ? @"/Setup_postgres_9.6_x64.exe" : @"/Setup_postgres_9.6.exe";

            var fileName = "postgres.exe";
            var fullPath = DownloadPath + "\\" + fileName;
            await Requests.SimpleDownload(url, fullPath, "Postgres", onStatus);
            return fullPath;
        }

        public async Task<String> DownloadDefaultDatabase(DatabaseStatusHandler onStatus)
        {
            var url = Utils.GetServerUrl("https://downloads.vendor.example/Diamond/BasePadrao/InstaladorBase.exe");
            var fileName = "InstaladorBasePostreSQL.exe";
            var fullPath = DownloadPath + "\\" + fileName;
            await Requests.SimpleDownload(url, fullPath, "Base Padrão", onStatus);
            return fullPath;
        }
    }
}
