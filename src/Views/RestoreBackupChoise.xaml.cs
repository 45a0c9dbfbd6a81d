/*
 * Asks whether to restore a backup at all. Checking either radio button writes the answer to
 * Info.RestoreBackup in the shared ViewModel and advances at once, without a confirm button. Going
 * back logs the stored answer and returns to the previous view.
 */
using Installer.Services;
using Installer.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Installer.Views
{
    public partial class RestoreBackupChoise : UserControl
    {
        private static readonly NLog.ILogger logger = LoggerService.GetLogger<RestoreBackupChoise>();

        public RestoreBackupChoise()
        {
            InitializeComponent();

            // WPF raises Checked only when a radio button changes state, so re-clicking the
            // already chosen option after coming back does not advance.
            rdbtnRestoreNo.Checked += (object a, RoutedEventArgs b) =>
            {
                ((ViewModel)DataContext).Info.RestoreBackup = false;
                ((ViewModel)DataContext).NextView();
            };

            rdbtnRestoreYes.Checked += (object a, RoutedEventArgs b) =>
            {
                ((ViewModel)DataContext).Info.RestoreBackup = true;
                ((ViewModel)DataContext).NextView();
            };
        }

        private void btnVoltar_Click(object sender, RoutedEventArgs e)
        {
            var msg = ((ViewModel)DataContext).Info.RestoreBackup ? "restaurar" : "não restaurar";
            logger.Info($"O cliente optou por {msg} um backup agora.");
            ((ViewModel)DataContext).BackView();
        }
    }
}
