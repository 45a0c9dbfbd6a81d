/*
 * Sets up the installer's main window: it starts logging, creates the view model, subscribes to
 * its title and close events and makes it the data context. It then builds the window title from
 * the assembly version plus an environment label. If the current Windows identity is not in the
 * Administrator role, it shows a warning and closes the window.
 */
using Installer.Model;
using Installer.Services;
using Installer.ViewModels;
using System;
using System.Windows;

namespace Installer
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            LoggerService.Init();
            LoggerService.GetLogger(this).Info("---------------------- Nova sessão do Mellevia Installer iniciada ----------------------");

            ViewModel model = new ViewModel();

            model.OnPageTitle += VM_OnPageTitle;
            model.OnCloseApplication += VM_OnCloseApplication;
            // OnClose and OnCloseApplication both end in the same handler, so either event closes
            // the window.
            model.OnClose += VM_OnCloseApplication;

            DataContext = model;

            // The label is set only for staging or QA; otherwise it stays empty and the title just
            // ends in a space.
            if (Utils.IsEnvStaging() || Utils.IsEnvQA())
            {
                ENVIRONMENT = Utils.IsEnvStaging() ? "HOMOLOGAÇÃO" : "DESENVOLVIMENTO";
            }

            // Field initializers run before the constructor body, so VERSION already holds the
            // assembly version here.
            Title = "Mellevia Installer - " + VERSION + " " + ENVIRONMENT;

            if (!IsAdministrator())
            {
                MessageBox.Show("Para executar este programa, você precisa estar logado como administrador.", "Mellevia Installer - Aviso", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Yes);

                // Close is called from inside the constructor, after the user dismisses the
                // warning.
                Close();
            }
        }

        private string VERSION = $"{System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}";
        private string ENVIRONMENT = "";

        private void VM_OnPageTitle(Cliente cliente)
        {
            // The view model calls this when a client is chosen, and it appends the client's CRM
            // code and name to the base title.
            Title = "Mellevia Installer - " + VERSION + " " + ENVIRONMENT + " (" + cliente.CodigoCRM + " - " + cliente.Nome + ")";
        }

        private void VM_OnCloseApplication()
        {
            Close();
        }

        public static bool IsAdministrator()
        {
            System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(identity);
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }
    }
}
