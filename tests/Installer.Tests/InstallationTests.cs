using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Installer.Classes;
using Installer.Dto;
using Installer.Exceptions;
using Installer.Model;
using Installer.Services;
using Newtonsoft.Json;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// ProgressInstallationView's steps: database, downloads, silent installs and restores.
    /// </summary>
    public class InstallationTests
    {
        private static readonly string SetupExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setup.exe");

        [Fact]
        public async Task TryConnect_ConnectsWithTheDefaultsAndNotWithAWrongPassword()
        {
            // The test expects the default connection settings to reach a running database.
            var service = new DatabaseService();
            Assert.True(await service.TryConnect());

            // Changing the password on the same Connection object must make the next TryConnect
            // fail, so each call reads the current connection values.
            service.Connection.password = "senha-errada";
            Assert.False(await service.TryConnect());
        }

        [Fact]
        public void ConfigureDefaultDatabaseParams_NamesTheLineDatabaseAndTheConnection()
        {
            var service = new DatabaseService();
            // The port set here must show up in the arguments: 5433 gives /PORT="5433", and the
            // IMMOBILE line gives the database MELLEVIA_IMMOBILE.
            service.Connection.port = 5433;

            var args = service.ConfigureDefaultDatabaseParams(LINHAS.IMMOBILE);

            Assert.Contains("/DATABASE=\"MELLEVIA_IMMOBILE\"", args);
            Assert.Contains("/PORT=\"5433\"", args);
            Assert.Contains("/VERYSILENT", args);
        }

        [Fact]
        public async Task DownloadPostgres_ReportsItsProgressUntilTheSetupIsInPlace()
        {
            var reports = new List<int>();

            // Every progress report must carry the BAIXANDO status.
            var path = await new DownloadService().DownloadPostgres((status, descricao, progress) =>
            {
                Assert.Equal(STATUS_DB.BAIXANDO, status);
                reports.Add(progress);
            });

            Assert.Equal(100, reports.Last());
            Assert.Equal(Utils.CalcularMD5(SetupExe), Utils.CalcularMD5(path));
            // No temporary file named by SetTempFile may remain once the download has returned.
            Assert.False(File.Exists(Utils.SetTempFile(path)));
        }

        [Fact]
        public async Task DownloadProduto_GivesTheFileWhoseChecksumTheServiceListed()
        {
            // Asks the download endpoint for application 1001 of the test customer; the server
            // answers its URL and the MD5 of the newest Setup.exe build.
            var json = await Requests.PostAsync(Utils.GetMSInstallerUrl() + "/api/installer/client/products/download",
                JsonConvert.SerializeObject(new { crm = TestServer.CRM, aplicativoIds = new[] { 1001 } }));
            var download = JsonConvert.DeserializeObject<List<ProdutoDownloadDto>>(json).Single();
            var produto = new Produto { Name = "Mellevia Pack", UrlDownload = download.url_download, Checksum = download.checksum };
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".exe");
            var descricoes = new List<string>();

            // The last description reported must be "100% Baixando", and the saved file must match
            // the listed checksum.
            await Requests.DownloadProduto(produto, LINHAS.PACK, path, (status, descricao, p, linha, exe) => descricoes.Add(descricao));

            Assert.Equal(produto.Checksum, Utils.CalcularMD5(path));
            Assert.Equal("100% Baixando", descricoes.Last());
        }

        /// <summary>
        /// Turns InstallService's event into a task: the first OnProdutoStatus status completes it,
        /// and TrySetResult ignores later ones. The task has no timeout, so an install that never
        /// raises the event hangs the test.
        /// </summary>
        private static Task<STATUS> Install(string linha, string fullPath)
        {
            var result = new TaskCompletionSource<STATUS>();
            var service = new InstallService(true);
            service.OnProdutoStatus += (produto, status, descricao) => result.TrySetResult(status);

            service.Queue(new Produto { Name = "Mellevia Pack" }, linha, fullPath);
            return result.Task;
        }

        [Fact]
        public async Task Queue_RunsTheSetupSilentlyWithItsLineArguments()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var exe = Path.Combine(folder, "50210.exe");
            File.Copy(SetupExe, exe);

            Assert.Equal(STATUS.SUCESSO, await Install(LINHAS.PACK, exe));
            Assert.Equal("50210.exe /inst /silent", File.ReadAllText(Path.Combine(folder, "setup.log")).Trim());

            // A setup path that does not exist must end in FALHA, not in an exception.
            Assert.Equal(STATUS.FALHA, await Install(LINHAS.PACK, Path.Combine(folder, "nao-existe.exe")));
            // A setup that ends with an error code has not installed the product.
            Assert.Equal(STATUS.FALHA, await Install(LINHAS.PACK, "/bin/false"));
        }

        /// <summary>
        /// Builds a PACK restore request: FullPath is a local file path for LOCAL restores and the
        /// cloud key for CLOUD restores.
        /// </summary>
        private static RestoreInfo RestoreInfo(RestoreType type, string fullPath)
        {
            return new RestoreInfo(LINHAS.PACK)
            {
                Restore = true,
                Type = type,
                Backup = new Backup { FullPath = fullPath, FileName = Path.GetFileName(fullPath), Database = "MELLEVIA_PACK" }
            };
        }

        [Fact]
        public async Task Restore_OfALocalBackupReportsProgressThenSucceeds()
        {
            var backup = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".backup");
            // The server reads 40000 bytes in chunks of 40000 / 4 + 1 = 10001 bytes, so it reports
            // 25, 50, 75 and then 100 percent (10001 × 100 / 40000 = 25), followed by the END
            // message.
            File.WriteAllBytes(backup, new byte[40000]);
            var progress = new List<int>();

            var restored = await new DatabaseService().Restore(TestServer.CRM, RestoreInfo(RestoreType.LOCAL, backup),
                (status, descricao, percent) => progress.Add(percent));

            Assert.True(restored);
            Assert.Equal(100, progress.Last());
        }

        [Fact]
        public async Task Restore_OfAMissingBackupRaisesTheBackupsError()
        {
            var missing = Path.Combine(Path.GetTempPath(), "nao-existe.backup");

            // The server answers a missing file with an ERROR message whose JSON holds this text.
            // Restore must surface only that inner message, without the "[Erro]" prefix.
            var error = await Assert.ThrowsAsync<BackupRestoreException>(() =>
                new DatabaseService().Restore(TestServer.CRM, RestoreInfo(RestoreType.LOCAL, missing), (s, d, p) => { }));
            Assert.Equal("O arquivo de backup nao-existe.backup não foi encontrado.", error.Message);
        }

        [Fact]
        public async Task Restore_RefusedByMelleviaBackupEndsWithoutWaitingForTheSocket()
        {
            // The local service knows no such customer, so it answers an error and sends nothing.
            var restore = new DatabaseService().Restore("999999", RestoreInfo(RestoreType.LOCAL, SetupExe), (s, d, p) => { });

            Assert.Same(restore, await Task.WhenAny(restore, Task.Delay(20000)));
            Assert.False(await restore);
        }

        [Fact]
        public async Task Restore_OfACloudBackupDownloadsThenRestores()
        {
            var descricoes = new List<string>();
            // The key's last path part is the file name that the server repeats in its
            // backup-automatic START, CONTINUE and END messages.
            var key = "123456/automatico/MELLEVIA_PACK/MELLEVIA_PACK_2024.03.10.22.00.00.postgres.bcir";

            var restored = await new DatabaseService().Restore(TestServer.CRM, RestoreInfo(RestoreType.CLOUD, key),
                (status, descricao, percent) => descricoes.Add(descricao));

            Assert.True(restored);
            // The download stage must reach 100% before the restore stage's reports, and the last
            // report must be the restore's 100%.
            Assert.Contains("100% Baixando backup", descricoes);
            Assert.Equal("100% Restaurando backup", descricoes.Last());
        }
    }
}
