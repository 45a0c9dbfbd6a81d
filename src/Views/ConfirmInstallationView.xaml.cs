/*
 * Shows a summary screen before installation. On Loaded it shows the machine type and, for servers
 * only, whether a backup is restored. It lists each product of every product line with its version
 * and shows the download directory from configuration. The back and next buttons hand navigation
 * to the view model. The edit button lets the user pick a folder and displays whatever the
 * configuration service returns after saving it.
 */
using Installer.Model;
using Installer.Services;
using Installer.ViewModels;
using Ookii.Dialogs.Wpf;
using System.Windows;
using System.Windows.Controls;
namespace Installer.Views
{
    public partial class ConfirmInstallationView : UserControl
    {
        public ConfirmInstallationView()
        {
            InitializeComponent();

            // Filling the view waits for Loaded so the DataContext behind VM is in place before it
            // is read.
            Loaded += ConfirmInstallationView_Load;
        }

        private ViewModel VM
        {
            // This is a hard cast, so a DataContext of any other type throws.
            get { return (ViewModel)DataContext; }
        }

        private void ConfirmInstallationView_Load(object sender, RoutedEventArgs e)
        {
            LoadTypeInstallation();

            LoadProducts();

            lblDiretorioDownload.Content = ConfiguracaoService.GetDirerorioDownloads();
        }

        private void LoadProducts()
        {
            // Clearing first keeps rows from doubling if Loaded fires again when the view is shown
            // anew.
            dataGridStatusInstallation.Items.Clear();

            foreach (LinhaProduto lp in VM.Info.Produtos)
            {
                foreach (Produto p in lp.Members)
                {
                    // Rows are anonymous objects, so grid column bindings must use the property
                    // names Produto and Versao.
                    dataGridStatusInstallation.Items.Add(new
                    {
                        Produto = p.Name,
                        Versao = p.Versao
                    });
                }
            }
        }

        private void LoadTypeInstallation()
        {
            if (VM.Info.Type == MachineType.Workstation)
            {
                lblTipoInstalacao.Content = "Estação";

                // Hidden still reserves the panel's space in the layout, unlike Collapsed.
                stackPanelRestauracao.Visibility = Visibility.Hidden;
            }
            else
            {
                lblTipoInstalacao.Content = "Servidor";

                stackPanelRestauracao.Visibility = Visibility.Visible;

                lblRestauracao.Content = VM.Info.RestoreBackup ? "Sim" : "Não";
            }
        }

        private void btnVoltar_Click(object sender, RoutedEventArgs e)
        {
            VM.BackView();
        }

        private void btnAvancar_Click(object sender, RoutedEventArgs e)
        {
            VM.NextView();
        }

        private void btnEditarDiretorio_Click(object sender, RoutedEventArgs e)
        {
            string path = lblDiretorioDownload.Content.ToString();

            var dlg = new VistaFolderBrowserDialog
            {
                SelectedPath = path
            };

            var result = dlg.ShowDialog();

            // ShowDialog returns a nullable bool; only true means the user confirmed a folder.
            if (result == true)
            {
                var novoDiretorio = dlg.SelectedPath;

                // Choosing the folder already shown skips the save.
                if (path == novoDiretorio) return;

                lblDiretorioDownload.Content = ConfiguracaoService.SaveDiterorioDownloads(novoDiretorio);
            }
        }
    }
}
