/*
 * Window that shows the default PostgreSQL host, port, user and password from the DatabaseService
 * constants; confirming sets DialogResult true.
 */
using Installer.Services;
using System.Windows;

namespace Installer.Views
{
    /// <summary>
    /// Shows the credentials of the default base; the user's confirmation closes it.
    /// </summary>
    public partial class ModalConfirmCredentialsDefaultDatabase : Window
    {
        public ModalConfirmCredentialsDefaultDatabase()
        {
            InitializeComponent();

            // Reads the constants rather than a DatabaseService instance, so changes made in
            // ModalDatabaseConnection don't appear here.
            txtCredenciais.Text = $"Servidor: {DatabaseService.DEFAULT_HOST}:{DatabaseService.DEFAULT_PORT}\n" +
                                  $"Usuário: {DatabaseService.DEFAULT_USER}\n" +
                                  $"Senha: {DatabaseService.DEFAULT_PASSWORD}";
        }

        private void btnConfirmar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
