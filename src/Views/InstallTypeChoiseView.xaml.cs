/*
 * Lets the user choose whether this machine is installed as a server or a workstation. Each radio
 * button writes its choice to the shared ViewModel's Info.Type, enables Next and swaps which panel
 * is visible. Next logs the choice and advances, and Back returns to the previous step.
 */
using Installer.ViewModels;
using NLog;
using System.Windows;
using System.Windows.Controls;
using Installer.Model;

namespace Installer.Views
{
    /// <summary>
    /// Interação lógica para InstallTypeChoiseView.xaml
    /// </summary>
    public partial class InstallTypeChoiseView : UserControl
    {
        private readonly static ILogger logger = Installer.Services.LoggerService.GetLogger<InstallTypeChoiseView>();

        public InstallTypeChoiseView()
        {
            InitializeComponent();
            // The handlers are attached after InitializeComponent, so the named controls exist
            // when they run; DataContext is read only when a button is checked.
            rdbtnServer.Checked += (a, b) => 
            {
                ((ViewModel)DataContext).Info.Type = MachineType.Server;
                btnAvancar.IsEnabled = true;
                stackServidor.Visibility = Visibility.Hidden;
                stackServidorMessage.Visibility = Visibility.Visible;
            };

            rdbtnWorkstation.Checked += (a, b) => 
            {
                ((ViewModel)DataContext).Info.Type = MachineType.Workstation;
                btnAvancar.IsEnabled = true;
                stackServidor.Visibility = Visibility.Visible;
                stackServidorMessage.Visibility = Visibility.Hidden;
            };
        }

        private void btnVoltar_Click(object sender, RoutedEventArgs e)
        {
            ViewModel vm = (ViewModel)DataContext;
            vm.BackView();
        }

        private void btnAvancar_Click(object sender, RoutedEventArgs e)
        {
            ViewModel vm = (ViewModel)DataContext;

            // Any type other than Server is logged as Estação.
            string installType = vm.Info.Type == MachineType.Server ? 
                "Servidor" : "Estação";

            logger.Info("O cliente selecionou a instalação no modo: " + installType);
            vm.NextView();
        }
    }
}
