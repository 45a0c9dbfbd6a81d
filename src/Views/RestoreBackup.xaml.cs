/*
 * Lets the user choose how one system line gets its data back: restore from a cloud backup,
 * restore from a local file, or skip the restore. The constructor picks the line's image and wires
 * the radio buttons and checkbox that control the advance button. Once loaded, the screen drops
 * the cloud option for clients without a backup plan, and when only one restore entry exists it
 * checks local and confirms at once. Confirm writes the choice into the RestoreInfo entry whose
 * LinhaSistema matches this screen, inside the shared ViewModel, then moves forward. Going back
 * clears that entry. A cloud restore first has to pass LoginPassaport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Installer.Exceptions;
using Installer.Model;
using Installer.Services;
using Installer.ViewModels;
using Microsoft.Win32;

namespace Installer.Views
{
    public partial class RestoreBackup : UserControl
    {
        private static readonly NLog.ILogger logger = LoggerService.GetLogger<RestoreBackup>();

        /// <summary>
        /// Casts DataContext on every read, so it only works after the DataContext is set; Loaded
        /// and the handlers use it, the constructor does not.
        /// </summary>
        private ViewModel VM
        {
            get => (ViewModel)DataContext;
        }

        public BitmapImage ImagemLinha { get; set; }

        public string LinhaSistema { get; private set; }

        public RestoreBackup(string linha)
        {
            // Need to run after UserControl initialization
            this.Loaded += RestoreBackup_Loaded;

            InitializeComponent();

            LinhaSistema = linha;

            // UriSource is applied in one step when EndInit runs, so it must be assigned between
            // BeginInit and EndInit.
            ImagemLinha = new BitmapImage();
            ImagemLinha.BeginInit();
            switch (linha)
            {
                case LINHAS.PACK:
                    ImagemLinha.UriSource = new Uri("/Installer;component/Assets/img/pack.png", UriKind.Relative);
                    break;
                case LINHAS.SHOP:
                    ImagemLinha.UriSource = new Uri("/Installer;component/Assets/img/shop.png", UriKind.Relative);
                    break;
                case LINHAS.BIMER:
                    ImagemLinha.UriSource = new Uri("/Installer;component/Assets/img/bimer.png", UriKind.Relative);
                    break;
                case LINHAS.IMMOBILE:
                    ImagemLinha.UriSource = new Uri("/Installer;component/Assets/img/immobile.png", UriKind.Relative);
                    break;
                case LINHAS.SPICE:
                    ImagemLinha.UriSource = new Uri("/Installer;component/Assets/img/spice.png", UriKind.Relative);
                    break;
            }
            ImagemLinha.EndInit();

            // Choosing either restore source is enough to allow advancing.
            rdbtnCloud.Checked += (object a, RoutedEventArgs b) => btnAvancar.IsEnabled = true;
            rdbtnLocal.Checked += (object a, RoutedEventArgs b) => btnAvancar.IsEnabled = true;
            // Skipping clears and locks both sources, so Confirm falls through to its last branch
            // and stores Restore = false.
            chkNoRestore.Checked += (object a, RoutedEventArgs b) =>
            {
                rdbtnCloud.IsChecked = false;
                rdbtnCloud.IsEnabled = false;
                rdbtnLocal.IsChecked = false;
                rdbtnLocal.IsEnabled = false;
                btnAvancar.IsEnabled = true;
            };
            // Both sources were cleared when skipping was checked, so advancing stays off until
            // one of them is picked again.
            chkNoRestore.Unchecked += (object a, RoutedEventArgs b) =>
            {
                rdbtnCloud.IsEnabled = true;
                rdbtnLocal.IsEnabled = true;
                btnAvancar.IsEnabled = false;
            };
        }

        private void RestoreBackup_Loaded(object sender, RoutedEventArgs e)
        {
            if (!VM.Cliente.HasBackupPlan)
            {
                /* If the client doesn't have backup services, the Restore Cloud Option must be removed.
                 * Loaded runs again when the screen comes back, and a second removal does nothing.
                 */
                stackPanelRestoreOpts.Children.Remove(rdbtnCloud);

                // With one entry in RestoresInfo and no cloud option, Confirm runs straight from
                // Loaded and opens the local file dialog without waiting for a click.
                if (VM.Info.RestoresInfo.Count == 1)
                {
                    /* The flow for local backup restore is being called all the time, but... 
                     * If there is no multiples backups restore for only one line, the UI can be skipped.
                     */

                    // The local option must be the default answer when cloud restore is missing
                    this.rdbtnLocal.IsChecked = true;

                    // And be confirmed immediately
                    Confirm();
                }
            }
        }

        private void btnVoltar_Click(object sender, RoutedEventArgs e)
        {
            ViewModel vM = (ViewModel)DataContext;

            // First throws if no entry matches LinhaSistema, so the ViewModel must hold an entry
            // for every line this screen is built for.
            RestoreInfo info = vM.Info.RestoresInfo.First(i => i.LinhaSistema == this.LinhaSistema);

            // Clearing the entry means a choice made here does not survive after the user steps
            // back.
            info.Clear();
            vM.BackView();
        }

        /// <summary>
        /// Walks the entries that already have a backup and stops at the first whose FileName
        /// equals filename. It then warns, naming that entry's line, and returns true. For example,
        /// if PACK already holds "a.bkp" and SHOP picks "a.bkp", the result is true. Only the name
        /// is compared, so the same name in different folders counts as a duplicate. The current
        /// line's own entry is part of the scan.
        /// </summary>
        private bool BackupFileAlreadySelected(string filename, List<RestoreInfo> listRestore)
        {
            var exists = false;
            var linha = "";

            foreach (var info in listRestore)
            {
                if (info.Backup == null)
                    continue;

                exists = info.Backup.FileName == filename;

                if (exists)
                {
                    linha = info.LinhaSistema;
                    break;
                }
            }

            if (exists)
                MessageBox.Show($"Esse arquivo já foi escolhido para ser restaurado na linha {linha}.\n\nEscolha outro arquivo de backup, por favor.", "Atenção");

            return exists;
        }

        private void btnAvancar_Click(object sender, RoutedEventArgs e)
        {
            Confirm();
        }

        /// <summary>
        /// Returns true at once if the client already has a Passaporte session. Otherwise it logs
        /// in by CodigoCRM and requires both the CRM code and the CNPJ to match the client after
        /// leading zeros are removed, so "00123" equals "123". On a match it stores the new token.
        /// Every other outcome shows a warning and returns false.
        /// </summary>
        private bool LoginPassaport()
        {
            if (this.VM.Cliente.IsLoggedPassaporte())
                return true;

            string msgError = "Esse login não corresponde aos dados do cliente que foi autenticado no inicio da instalação." +
                        "\n" +
                        "\nPor favor, tente novamente ou reinicie instalação utilizando a opção \"Entrar com Email\".";

            try
            {
                var clienteManager = new AutenticacaoService();
                var clientePassaporte = clienteManager.LoginWithEmail(this.VM.Cliente.CodigoCRM);
                if (clientePassaporte == null)
                {
                    MessageBox.Show("Falha na autenticação com o Passaporte." +
                              "\n" +
                              "\nPor favor, tente novamente ou reinicie instalação utilizando a opção \"Entrar com email\".",
                              "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);

                    return false;
                }

                var hasSameCRM = clientePassaporte.CodigoCRM.TrimStart('0') == this.VM.Cliente.CodigoCRM.TrimStart('0');
                var hasSameCNPJ = clientePassaporte.Cnpj.TrimStart('0') == this.VM.Cliente.Cnpj.TrimStart('0');

                if (hasSameCRM && hasSameCNPJ)
                {
                    this.VM.Cliente.UpdatePassaportToken(clientePassaporte.PassaporteToken);
                    return true;
                }
                else
                {
                    MessageBox.Show(msgError, "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            catch (SubscribersNotFoundException notFoundEx)
            {
                logger.Error(notFoundEx, "Erro na autenticação com o passaporte");

                MessageBox.Show(msgError, "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Erro na autenticação com o passaporte");

                MessageBox.Show("Falha na autenticação com o Passaporte." +
                              "\n" +
                              "\nPor favor, tente novamente ou reinicie instalação utilizando a opção \"Entrar com email\".",
                              "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
        }

        private void Confirm()
        {
            // This is the same entry that btnVoltar_Click clears, so every path below writes the
            // choice for this line only.
            var info = this.VM.Info.RestoresInfo.First(i => i.LinhaSistema == this.LinhaSistema);

            if (this.rdbtnCloud.IsChecked == true)
            {
                if (!LoginPassaport())
                    return;

                ModalCloudBackupSelect modal = new ModalCloudBackupSelect(this.VM.Cliente.CodigoCRM);
                // If the modal is cancelled, the entry is left unchanged and the screen stays
                // open.
                if (modal.ShowDialog() == true)
                {
                    if (BackupFileAlreadySelected(modal.Selected.FileName, this.VM.Info.RestoresInfo))
                        return;

                    info.Restore = true;
                    info.Type = RestoreType.CLOUD;
                    info.Backup = modal.Selected;

                    this.VM.NextView();
                }
            }
            else if (this.rdbtnLocal.IsChecked == true)
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                // The filter lets through any *.bcir file, but the check below accepts only names
                // ending in ".postgres.bcir", so "x.bcir" is rejected and "x.postgres.bcir"
                // passes.
                openFileDialog.Filter = "Mellevia Backup files (*.bcir)|*.bcir|Backup files (*.bkp;*.backup_postgresql;*.backup)|*.bkp;*.backup_postgresql;*.backup;";

                List<string> extensions = new List<string>
                {
                    ".postgres.bcir",
                    ".bkp",
                    ".backup_postgresql",
                    ".backup"
                };

                if (openFileDialog.ShowDialog() == true)
                {
                    // EndsWith here is case-sensitive, so "DATA.BKP" is refused even though it
                    // ends in the right letters.
                    if (!extensions.Any(ex => openFileDialog.FileName.EndsWith(ex)))
                    {
                        MessageBox.Show("Somente são aceitas as extensões " + String.Join(", ", extensions) + ".", "Atenção");
                        return;
                    }

                    // SafeFileName is the name without its folder, which matches how
                    // Backup.FileName is stored and compared.
                    if (BackupFileAlreadySelected(openFileDialog.SafeFileName, this.VM.Info.RestoresInfo))
                        return;

                    info.Restore = true;
                    info.Type = RestoreType.LOCAL;
                    info.Backup = new Backup
                    {
                        FullPath = openFileDialog.FileName,
                        FileName = openFileDialog.SafeFileName
                    };

                    this.VM.NextView();
                }
            }
            else
            {
                // Neither source is checked, which only happens when skipping is chosen, so only
                // Restore is reset and Type and Backup are left as they were.
                info.Restore = false;
                this.VM.NextView();
            }
        }

    }
}
