/*
 * Window that runs the Passaporte login: LoginPassaporte returns the user and token, and
 * ClientesDoUsuario turns the user's subscribers into customers. A single customer closes the
 * window at once. With more, the login panel is hidden and the list shown, so btnEscolher_Click
 * can take the user's choice. LoginWithEmail reads Cliente and Erro after ShowDialog returns.
 */
using Installer.Exceptions;
using Installer.Model;
using Installer.Services;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Installer.Views
{
    /// <summary>
    /// Signs in at Passaporte with e-mail and password and, when several customers are left,
    /// lets the user pick one.
    /// </summary>
    public partial class ModalLoginPassaporte : Window
    {
        private static readonly NLog.ILogger logger = LoggerService.GetLogger<ModalLoginPassaporte>();

        private readonly AutenticacaoService autenticacao;
        private readonly string crm;

        internal Cliente Cliente { get; private set; }

        /// <summary>
        /// Set when the user has no customer to install; LoginWithEmail throws it.
        /// </summary>
        internal Exception Erro { get; private set; }

        internal ModalLoginPassaporte(AutenticacaoService autenticacao, string crm)
        {
            InitializeComponent();

            this.autenticacao = autenticacao;
            this.crm = crm;
        }

        private void btnEntrar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // LoginPassaporte waits on its HTTP call, so the window is blocked until
                // Passaporte answers.
                var usuario = autenticacao.LoginPassaporte(txtEmail.Text, pwdSenha.Password, out string token);
                List<Cliente> clientes = autenticacao.ClientesDoUsuario(usuario, token, crm);

                // Zero customers never reach this point, because ClientesDoUsuario throws
                // SubscribersNotFoundException instead.
                if (clientes.Count == 1)
                {
                    Cliente = clientes[0];
                    DialogResult = true;
                    return;
                }

                listClientes.ItemsSource = clientes;
                stackLogin.Visibility = Visibility.Collapsed;
                stackClientes.Visibility = Visibility.Visible;
            }
            catch (SubscribersNotFoundException ex)
            {
                // Stored instead of shown, and the window is closed with false, so LoginWithEmail
                // rethrows it to its caller.
                Erro = ex;
                DialogResult = false;
            }
            catch (APIComunicationException ex)
            {
                // The message is meant for the user, such as wrong credentials, and the window
                // stays open for another try.
                MessageBox.Show(ex.Message, "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                // Any other failure is logged and replaced by a generic message.
                logger.Error(ex, "Falha no login do Passaporte");
                MessageBox.Show("Não foi possível entrar no Passaporte, tente novamente mais tarde.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnEscolher_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection the click is ignored.
            if (listClientes.SelectedItem is Cliente cliente)
            {
                Cliente = cliente;
                DialogResult = true;
            }
        }
    }
}
