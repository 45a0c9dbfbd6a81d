/*
 * Drives the installer wizard. CurrentView holds the screen on show, and NextView picks the next
 * one from the type of the current screen plus the choices stored in Info. Show pushes the screen
 * being left, so BackView can return to that same instance. GoToMain resets the customer state,
 * shows the contract and starts LoadProdutos on a pool thread. That load fills Info.Produtos and
 * Info.RestoresInfo, then sets either ProdutosCliente or ProdutosClienteGetError, and the restore
 * screens walk Info.RestoresInfo in order. Close, CloseApplication and OnPageTitle only raise
 * events for the window to act on.
 */
using Installer.Model;
using Installer.Services;
using Installer.Views;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Installer.ViewModels
{
    /// <summary>
    /// The wizard: the customer, what will be installed and the screen MainWindow shows. Every
    /// screen inherits it as its DataContext.
    /// </summary>
    internal class ViewModel : INotifyPropertyChanged
    {
        private static readonly ILogger logger = LoggerService.GetLogger<ViewModel>();

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<Cliente> OnPageTitle;
        public event Action OnCloseApplication;
        public event Action OnClose;

        public InstallInfo Info { get; } = new InstallInfo();
        public Cliente Cliente { get; private set; }
        public List<LinhaProduto> ProdutosCliente { get; private set; }
        public String ProdutosClienteGetError { get; private set; }

        // The screens before the current one, so BackView returns to the same instance.
        private readonly Stack<UserControl> history = new Stack<UserControl>();
        /// <summary>
        /// Starts on StartView without going through Show, so history starts empty and BackView
        /// does nothing on that screen.
        /// </summary>
        private UserControl currentView = new StartView();

        public UserControl CurrentView
        {
            get => currentView;
            private set
            {
                currentView = value;
                // Raises PropertyChanged so a binding on CurrentView swaps the screen; pushing to
                // history is left to Show.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentView)));
            }
        }

        public void Close()
        {
            OnClose?.Invoke();
        }

        public void CloseApplication()
        {
            OnCloseApplication?.Invoke();
        }

        /// <summary>
        /// Shows the contract and loads, in the background, the products ContractView waits for.
        /// </summary>
        public void GoToMain(Cliente cliente)
        {
            Cliente = cliente;
            // Cleared first, so a reader sees both as null while the new load runs.
            ProdutosCliente = null;
            ProdutosClienteGetError = null;
            OnPageTitle?.Invoke(cliente);

            Show(new ContractView());
            // Not awaited: LoadProdutos runs on the thread pool and reports only through
            // ProdutosCliente or ProdutosClienteGetError, because it catches every exception
            // itself.
            Task.Run(() => LoadProdutos(cliente));
        }

        public void NextView()
        {
            var next = GetNextView();

            // The last screen stays where it is.
            if (next != null)
                Show(next);
        }

        public void BackView()
        {
            // With an empty history the current screen stays; popping brings back the earlier
            // instance with whatever the user had filled in.
            if (history.Count > 0)
                CurrentView = history.Pop();
        }

        private void Show(UserControl view)
        {
            // The screen being left is pushed first, so each Show adds exactly one step for
            // BackView to undo.
            history.Push(CurrentView);
            CurrentView = view;
        }

        private UserControl GetNextView()
        {
            switch (CurrentView)
            {
                case ContractView _:
                    return new InstallTypeChoiseView();
                case InstallTypeChoiseView _:
                    // Example: Server goes to RestoreBackupChoise, and Workstation goes straight
                    // to ConfirmInstallationView.
                    return Info.Type == MachineType.Server ? new RestoreBackupChoise() : (UserControl)new ConfirmInstallationView();
                case RestoreBackupChoise _:
                    return Info.RestoreBackup ? GetRestoreView(0) : new ConfirmInstallationView();
                case RestoreBackup restoreView:
                    // First throws InvalidOperationException if the screen's line has no entry in
                    // RestoresInfo.
                    var info = Info.RestoresInfo.First(i => i.LinhaSistema == restoreView.LinhaSistema);
                    // Example with RestoresInfo [A, B]: on A's screen a Restore of true shows A's
                    // confirmation, while false or null moves to index 1, B's screen; from B,
                    // index 2 gives ConfirmInstallationView.
                    return info.Restore == true ? new RestoreBackupConfirm(info) : GetRestoreView(Info.RestoresInfo.IndexOf(info) + 1);
                case RestoreBackupConfirm confirmView:
                    // Moves on from the confirmed line's position, the same step a skipped line
                    // takes.
                    return GetRestoreView(Info.RestoresInfo.IndexOf(confirmView.Info) + 1);
                case ConfirmInstallationView _:
                    return new ProgressInstallationView();
                default:
                    // Covers ProgressInstallationView and any screen not listed above.
                    return null;
            }
        }

        // The restore screen of the line at that position, or the confirmation after the last one.
        private UserControl GetRestoreView(int index)
        {
            // An index equal to Count, for example 2 with two lines, falls through to the
            // confirmation screen.
            if (index < Info.RestoresInfo.Count)
                return new RestoreBackup(Info.RestoresInfo[index].LinhaSistema);

            return new ConfirmInstallationView();
        }

        private async Task LoadProdutos(Cliente cliente)
        {
            try
            {
                var produtoService = new ProdutoService();
                var linhas = await produtoService.GetByCliente(cliente.CodigoCRM);

                foreach (var linha in linhas)
                {
                    // Downloads are fetched once per line and matched to that line's products by
                    // id_aplicativo_updc; a product with no match keeps its fields as they were.
                    var downloads = await produtoService.GetForDownload(cliente.CodigoCRM, linha);
                    foreach (var produto in linha.Members)
                    {
                        var download = downloads.FirstOrDefault(d => d.id_aplicativo_updc == produto.IdAplicativoUPDC);
                        if (download == null)
                            continue;

                        produto.Versao = download.versao;
                        produto.UrlDownload = download.url_download;
                        produto.Checksum = download.checksum;
                        produto.IdVersao = download.id_versao;
                    }
                }

                // Mellevia Backup and the Updater are installed only where the local ones are
                // missing or older than the published minimum.
                var dnt = linhas.FirstOrDefault(l => l.Name == LINHAS.DNT);
                if (dnt != null)
                {
                    // BackupService.NeedInstall is synchronous and runs on this pool thread, while
                    // the Updater check is awaited.
                    var backupNeedInstall = new BackupService().NeedInstall(cliente.CodigoCRM);
                    var updaterNeedInstall = await new UpdaterService().NeedInstall();

                    // Removes by name prefix, so every product whose name starts with either
                    // prefix is dropped when its check says no install is needed.
                    dnt.Members.RemoveAll(p => (p.Name.StartsWith("Mellevia Backup") && !backupNeedInstall)
                                            || (p.Name.StartsWith("Updater_Full") && !updaterNeedInstall));
                }

                // A null result from GetPlanFromAPI counts as having no plan.
                cliente.HasBackupPlan = BackupService.GetPlanFromAPI(cliente.CodigoCRM)?.active == true;

                // The Info lists are cleared and refilled only after every lookup above has
                // succeeded, so an exception leaves them as the previous load left them.
                Info.Produtos.Clear();
                Info.Produtos.AddRange(linhas);
                Info.RestoresInfo.Clear();
                // Adds one RestoreInfo per line listed in LINHAS.AVAILABLE_FOR_POSTGRES, in the
                // order the lines came back, which is the order GetNextView walks.
                Info.RestoresInfo.AddRange(linhas.Where(l => LINHAS.AVAILABLE_FOR_POSTGRES.Contains(l.Name)).Select(l => new RestoreInfo(l.Name)));

                // Set last, so a non-null ProdutosCliente means Info is already filled.
                ProdutosCliente = linhas;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Falha ao obter os produtos do cliente");
                // Only the message is kept for the screen to show, and ProdutosCliente stays null.
                ProdutosClienteGetError = ex.Message;
            }
        }
    }
}
