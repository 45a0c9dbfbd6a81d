/*
 * Window that lists cloud backups from BackupService.GetCloudBackupFiles and returns the chosen
 * Backup through Selected with DialogResult true.
 */
using Installer.Exceptions;
using Installer.Model;
using Installer.Services;
using System.Windows;

namespace Installer.Views
{
    /// <summary>
    /// Lists the customer's cloud backups, newest first, for RestoreBackup to pick one.
    /// </summary>
    public partial class ModalCloudBackupSelect : Window
    {
        public Backup Selected { get; private set; }

        public ModalCloudBackupSelect(string crm)
        {
            InitializeComponent();

            try
            {
                // Loaded in the constructor, so the window waits for the list; on
                // APIComunicationException a warning is shown and the grid stays empty.
                dataGridBackups.ItemsSource = new BackupService().GetCloudBackupFiles(crm);
            }
            catch (APIComunicationException ex)
            {
                MessageBox.Show(ex.Message, "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected, OK does nothing and the window stays open.
            if (dataGridBackups.SelectedItem is Backup backup)
            {
                Selected = backup;
                DialogResult = true;
            }
        }
    }
}
