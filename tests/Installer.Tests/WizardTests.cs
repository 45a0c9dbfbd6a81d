using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Installer.Exceptions;
using Installer.Services;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// What the wizard loads and offers: cloud backups, the local programs to install, the cloud
    /// plan and the download folder.
    /// </summary>
    public class WizardTests
    {
        [Fact]
        public void GetCloudBackupFiles_KeepsPostgresAndBkpBackupsNewestFirst()
        {
            // Only .postgres.bcir and .bkp keys are expected, newest first across both kinds.
            var backups = new BackupService().GetCloudBackupFiles(TestServer.CRM);

            Assert.Equal(new[]
            {
                "MELLEVIA_SHOP_2024.05.01.08.30.00.bkp",
                "MELLEVIA_PACK_2024.04.20.12.15.00.postgres.bcir",
                "MELLEVIA_PACK_2024.03.10.22.00.00.postgres.bcir"
            }, backups.Select(b => b.FileName));
            // Database is the file name before its date stamp, and Date is read from the dotted
            // stamp.
            Assert.Equal(new[] { "MELLEVIA_SHOP", "MELLEVIA_PACK", "MELLEVIA_PACK" }, backups.Select(b => b.Database));
            Assert.Equal(new DateTime(2024, 4, 20, 12, 15, 0), backups[1].Date);
            // FullPath keeps the whole key, which a cloud restore later sends back to the server.
            Assert.Equal("123456/manual/MELLEVIA_PACK/MELLEVIA_PACK_2024.04.20.12.15.00.postgres.bcir", backups[1].FullPath);
        }

        [Fact]
        public void GetCloudBackupFiles_UnknownCustomerGivesTheServiceMessage()
        {
            var error = Assert.Throws<APIComunicationException>(() => new BackupService().GetCloudBackupFiles("999999"));

            // The server's 404 text becomes the exception message unchanged.
            Assert.Equal("Cliente 999999 não encontrado.", error.Message);
        }

        [Fact]
        public async Task NeedInstall_ComparesTheLocalProgramsWithThePublishedMinimums()
        {
            // Resets the cache so the minimums come from the server's settings.json.
            TestServer.ResetSettings();

            // Mellevia Backup reports 4.3.1-7 against a minimum of 4.2.0.0; the Updater 3.0.2 against 3.1.0.
            Assert.False(new BackupService().NeedInstall(TestServer.CRM));
            Assert.True(await new UpdaterService().NeedInstall());
        }

        [Fact]
        public void GetPlan_TellsWhetherTheCustomerAskedHasACloudPlan()
        {
            Assert.True(BackupService.GetPlanFromAPI(TestServer.CRM).active);
            Assert.False(BackupService.GetPlanFromAPI(TestServer.CRM_SEM_PLANO).active);

            Assert.True(BackupService.GetPlan(TestServer.CRM).size > 0);
            Assert.Equal(0, BackupService.GetPlan(TestServer.CRM_SEM_PLANO).size);
        }

        [Fact]
        public void DownloadFolder_IsSavedAndReadBack()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);

            var saved = ConfiguracaoService.SaveDiterorioDownloads(folder);

            // The saved path joins the folder and Installer-Downloads with a backslash, whatever
            // the system's separator.
            Assert.Equal(folder + "\\Installer-Downloads", saved);
            Assert.Equal(saved, ConfiguracaoService.GetDirerorioDownloads());
        }
    }
}
