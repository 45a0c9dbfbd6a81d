/*
 * Window that edits the shared DatabaseService.Connection in place and tests it with TryConnect
 * before closing with DialogResult true.
 */
using Installer.Services;
using System.Windows;

namespace Installer.Views
{
    /// <summary>
    /// Asks for the PostgreSQL connection and closes only once it connects.
    /// </summary>
    public partial class ModalDatabaseConnection : Window
    {
        private readonly DatabaseService databaseService;

        public ModalDatabaseConnection(DatabaseService databaseService)
        {
            InitializeComponent();

            this.databaseService = databaseService;
            // The fields start from the current Connection, so reopening the window shows the last
            // values entered.
            txtHost.Text = databaseService.Connection.host;
            txtPorta.Text = databaseService.Connection.port.ToString();
            txtUsuario.Text = databaseService.Connection.user;
            pwdSenha.Password = databaseService.Connection.password;
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // A port that isn't a number is rejected before Connection is touched.
            if (!int.TryParse(txtPorta.Text, out int porta))
            {
                MessageBox.Show("Informe uma porta válida.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Connection is overwritten before the test, so a failed attempt leaves the rejected
            // values in it.
            databaseService.Connection.host = txtHost.Text;
            databaseService.Connection.port = porta;
            databaseService.Connection.user = txtUsuario.Text;
            databaseService.Connection.password = pwdSenha.Password;

            // Disabled while connecting, so a second click can't start another test; TryConnect
            // can take up to its 10-second timeout.
            btnOk.IsEnabled = false;
            var connected = await databaseService.TryConnect();
            btnOk.IsEnabled = true;

            if (connected)
                DialogResult = true;
            else
                MessageBox.Show("Não foi possível conectar ao banco de dados com os dados informados.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
