/*
 * Shows and drives the installer's progress page. On load it builds the database, download and
 * install services and fills the grid with one row per selected product. It then sets up the
 * database side, which only servers do, and starts product downloads on a background task.
 * Download events move a product to installing and queue it in the install service. Product status
 * events update the grid on the UI thread and count finished products; when that count reaches the
 * total, the backup restore starts. Handlers set shared flags that a watcher thread polls through
 * CheckFinish, which enables closing and advances the view model once every stage is done and any
 * required credential confirmation has been given.
 */
using Installer.Classes;
using Installer.Events;
using Installer.Exceptions;
using Installer.Model;
using Installer.Services;
using Installer.ViewModels;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Installer.Views
{
    /// <summary>
    /// Interação lógica para ProgressInstallationView.xaml
    /// </summary>
    public partial class ProgressInstallationView : UserControl
    {
        private static readonly ILogger logger = LoggerService.GetLogger<ProgressInstallationView>();
        /// <summary>
        /// Runs DoCheckToFinish; the close button aborts it.
        /// </summary>
        private Thread ThreadCheckToFinish;
        /// <summary>
        /// The watcher waits on this for at most 2500 ms between checks, so it sets the polling
        /// interval unless signalled.
        /// </summary>
        private static AutoResetEvent _AREvt;

        /// <summary>
        /// Client CRM code, passed to every database restore.
        /// </summary>
        private string crm;
        /// <summary>
        /// Restore entries from the view model; StartRestore only acts on those whose Restore is
        /// true.
        /// </summary>
        private List<RestoreInfo> restoreInfo;
        private DatabaseService databaseService;
        private DownloadService downloadService;
        private InstallService installService;

        /// <summary>
        /// Sum of members across all product lines, set in StartProductsInstall before library
        /// members are filtered out.
        /// </summary>
        private int TotalProdutos = 0;
        /// <summary>
        /// Counts every SUCESSO or FALHA product event, so a failed product still counts as
        /// finished.
        /// </summary>
        private int TotalProdutosInstalados = 0;

        /// <summary>
        /// Stops the watcher loop once true.
        /// </summary>
        private bool InstalacaoFinalizada = false;
        private bool AllProductsInstalled = false;
        /// <summary>
        /// Becomes true when PostgreSQL status reaches SUCESSO or FALHA, so a failure still lets
        /// the installation finish; set directly for workstations.
        /// </summary>
        private bool ConfigDbOK = false;
        /// <summary>
        /// True once restore reaches SUCESSO or FALHA, or when no restore is needed; while true,
        /// finishing all products does not start a restore.
        /// </summary>
        private bool RestoreDbOK = false;
        /// <summary>
        /// Set when any default base is installed; completion then requires
        /// ModalConfirmCredentialsDefaultDatabase to return true.
        /// </summary>
        private bool IsNecessaryConfirmCredentials = false;
        private bool AwaitConfirCredentials = false;
        private bool ConfirCredentialsIsDone = false;

        /// <summary>
        /// Default database installer path, downloaded once and reused by every later
        /// InstallDefaultBase call.
        /// </summary>
        private string defaultDbEXE = null;

        /// <summary>
        /// The DataContext must be a ViewModel before Load runs; any other type makes this cast
        /// throw.
        /// </summary>
        private ViewModel VM { get { return (ViewModel)DataContext; } }
        public event ProdutoStatusHandler OnChangeStatusProduto;
        public event DatabaseStatusHandler OnChangeStatusPostgreSQL;
        public event DatabaseStatusHandler OnChangeStatusRestore;
        public event AllProductsInstalledHandler OnAllProductsInstalled;

        /// <summary>
        /// Each status event is wired to this view's own handler, so raising an event by name
        /// updates this page.
        /// </summary>
        public ProgressInstallationView()
        {
            InitializeComponent();
            OnChangeStatusProduto += VM_OnChangeStatusProduto;
            OnChangeStatusPostgreSQL += VM_OnChangeStatusPostgreSQL;
            OnChangeStatusRestore += VM_OnChangeStatusRestore;
            Loaded += ProgressInstallationView_Load;
            OnAllProductsInstalled += ProgressInstallationView_OnAllProductsInstalled;
        }

        /// <summary>
        /// Raised on whatever thread reported the last finished product; restore is skipped for
        /// workstations, when no backup restore was chosen, or after restore has ended.
        /// </summary>
        private async void ProgressInstallationView_OnAllProductsInstalled() 
        {
            if (RestoreDbOK) return;

            await StartRestore();
        }

        /// <summary>
        /// DatabaseConfiguration is awaited, so PostgreSQL and any default bases are handled before
        /// product downloads begin. The watcher starts only afterwards.
        /// </summary>
        private async void ProgressInstallationView_Load(object sender, RoutedEventArgs e)
        {
            databaseService = new DatabaseService();
            databaseService.OnPostgresStatus += VM_OnChangeStatusPostgreSQL;

            downloadService = new DownloadService();
            // The lambda reads installService only when an event arrives, which is after
            // installService is assigned below.
            downloadService.OnProductsDownload += (status, descricao, produto, linha, exePath) =>
            {
                OnChangeStatusProduto(produto, status, descricao);
                if (status == STATUS.INSTALANDO) installService.Queue(produto, linha, exePath);
            };

            // The install service is told whether this machine is a server.
            installService = new InstallService(VM.Info.Type == MachineType.Server);
            installService.OnProdutoStatus += VM_OnChangeStatusProduto;
            crm = VM.Cliente.CodigoCRM;
            restoreInfo = VM.Info.RestoresInfo;

            LoadProducts();
            await DatabaseConfiguration();
            StartProductsInstall();
            WatchInstallProcess();
            RemoveAllTempFiles();
        }

        /// <summary>
        /// Deletes only .tmp files directly in the download folder; Directory.GetFiles without a
        /// search option does not look in subfolders.
        /// </summary>
        private void RemoveAllTempFiles() 
        {
            string[] files = Directory.GetFiles(downloadService.DownloadPath, "*.tmp");

            foreach (string file in files) File.Delete(file);
        }

        /// <summary>
        /// Every grid row whose name matches is replaced with a new anonymous object, because
        /// anonymous type properties are read-only. A null descricao falls back to the status table
        /// text for the new status.
        /// </summary>
        private void VM_OnChangeStatusProduto(Produto produto, STATUS status, string descricao = null)
        {
            produto.Status = status;
            if(status == STATUS.SUCESSO || status == STATUS.FALHA) TotalProdutosInstalados++;

            //Recuperar a referencia do produto
            dynamic produtoStatus = Status.Produto[produto.Status.ToString()];
            // Status events arrive from service threads, so the rows are read and changed on the
            // UI thread.
            Dispatcher.Invoke(() =>
            {
                for (int i = 0; i < grdProgressInstallation.Items.Count; i++)
                {
                    // Rows are anonymous objects, so the name is read through dynamic.
                    string nomeProduto = ((dynamic)grdProgressInstallation.Items[i]).nome;

                    if (nomeProduto == produto.Name)
                    {
                        grdProgressInstallation.Items[i] = new
                        {
                            nome = produto.Name,
                            versao = produto.Versao,
                            icon = produtoStatus.icon,
                            descricao = descricao == null ? produtoStatus.descricao : descricao
                        };
                        grdProgressInstallation.Items.Refresh();
                    }
                }
            });

            // With lines of 3 and 2 members, TotalProdutos is 5; the fifth SUCESSO or FALHA makes
            // the counts equal and starts the restore.
            AllProductsInstalled = TotalProdutosInstalados == TotalProdutos;
            if (AllProductsInstalled) OnAllProductsInstalled();
        }

        /// <summary>
        /// Must run on the UI thread; VM_OnChangeStatusRestore marshals calls here. BAIXANDO shows
        /// a 0–100 progress bar in place of the icon; any other status removes the bar and shows
        /// the status icon.
        /// </summary>
        private void ChangeStatusRestore(STATUS_DB status, int percentProgress, string description)
        {
            RestoreDbOK = status == STATUS_DB.SUCESSO || status == STATUS_DB.FALHA;

            dynamic dbStatus = Status.Restauracao[status.ToString()];
            lblStatusRestoreDb.Content = string.IsNullOrEmpty(description) ? dbStatus.descricao : description;

            if (status == STATUS_DB.BAIXANDO)
            {
                // While downloading, the status image is taken out so only the progress bar shows.
                var image = stackPanelRestoreDetalhes.Children.OfType<Image>().FirstOrDefault();
                if (image != null) stackPanelRestoreDetalhes.Children.Remove(image);

                var progress = stackPanelRestore.Children.OfType<ProgressBar>().FirstOrDefault();

                // The bar is created on the first download report and only updated after that.
                if (progress == null)
                {
                    progress = new ProgressBar()
                    {
                        Name = "progressRestoreDb",
                        Minimum = 0,
                        Maximum = 100,
                        Value = percentProgress,
                        Margin = new Thickness(5),
                        Width = 200,
                    };

                    stackPanelRestore.Children.Add(progress);
                }
                else
                {
                    progress.Value = percentProgress;
                }
            }
            else
            {
                var progress = stackPanelRestore.Children.OfType<ProgressBar>().FirstOrDefault();
                if (progress != null) stackPanelRestore.Children.Remove(progress);

                var bitMap = new BitmapImage();
                bitMap.BeginInit();
                // The icon path from the status table is appended to the application pack URI, so
                // it resolves to an embedded resource.
                bitMap.UriSource = new Uri(string.Format("pack://application:,,,{0}", dbStatus.icon));
                bitMap.EndInit();

                imgStatusRestoreDb.Source = bitMap;
                imgStatusRestoreDb.Margin = new Thickness(0, 0, 10, 0);

                // The panel holds a single child after the image was removed during download; the
                // image is put back in front only then, so it is never inserted twice.
                if (stackPanelRestoreDetalhes.Children.Count == 1)
                    stackPanelRestoreDetalhes.Children.Insert(0, imgStatusRestoreDb);
            }
        }

        /// <summary>
        /// Parameters come in a different order from ChangeStatusRestore, with progress last and
        /// defaulting to 0.
        /// </summary>
        private void VM_OnChangeStatusRestore(STATUS_DB status, string description = null, int progress = 0)
        {
            Dispatcher.Invoke(() => {
                ChangeStatusRestore(status, progress, description);
            });
        }

        /// <summary>
        /// Same layout logic as ChangeStatusRestore, applied to the PostgreSQL panel; every status
        /// change is also logged.
        /// </summary>
        private void ChangeStatusPostgreSQL(STATUS_DB status, string descricao, int percentProgress)
        {
            ConfigDbOK = status == STATUS_DB.SUCESSO || status == STATUS_DB.FALHA;
            dynamic dbStatus = Status.InstalacaoPostgresql[status.ToString()];

            descricao = descricao == null ? dbStatus.descricao : descricao;

            lblStatusDb.Content = descricao;
            logger.Info(string.Format("PostgreSQL -> {0} - {1}", status, descricao));

            if (status == STATUS_DB.BAIXANDO)
            {
                var image = stackPanelDBDetalhes.Children.OfType<Image>().FirstOrDefault();
                if (image != null) stackPanelDBDetalhes.Children.Remove(image);

                var progress = stackPanelDB.Children.OfType<ProgressBar>().FirstOrDefault();

                if (progress == null)
                {
                    progress = new ProgressBar()
                    {
                        Name = "progressDownloadDb",
                        Minimum = 0,
                        Maximum = 100,
                        Value = percentProgress,
                        Margin = new Thickness(5),
                        Width = 200,
                    };

                    stackPanelDB.Children.Add(progress);
                }
                else {
                    progress.Value = percentProgress;
                }
            }
            else
            {
                var progress = stackPanelDB.Children.OfType<ProgressBar>().FirstOrDefault();
                if (progress != null) stackPanelDB.Children.Remove(progress);

                var bitMap = new BitmapImage();
                bitMap.BeginInit();
                bitMap.UriSource = new Uri(string.Format("pack://application:,,,{0}", dbStatus.icon));
                bitMap.EndInit();

                imgStatusDb.Source = bitMap;
                imgStatusDb.Margin = new Thickness(0, 0, 10, 0);

                if (stackPanelDBDetalhes.Children.Count == 1)
                    stackPanelDBDetalhes.Children.Insert(0, imgStatusDb);
            }
        }

        /// <summary>
        /// Records the status on VM.Info.DatabaseInfo before redrawing, both on the UI thread.
        /// </summary>
        private void VM_OnChangeStatusPostgreSQL(STATUS_DB status, string descricao, int progress = 0)
        {
            Dispatcher.Invoke(() =>{
                VM.Info.DatabaseInfo.Status = status;
                ChangeStatusPostgreSQL(status, descricao, progress);
            });
        }

        /// <summary>
        /// Adds one row per member of each line, with icon and text taken from that product's
        /// current status, and logs the full selection in one entry.
        /// </summary>
        private void LoadProducts()
        {
            grdProgressInstallation.Items.Clear();
            StringBuilder logInit = new StringBuilder();
            logInit.AppendLine("Iniciando processo de instalação");
            logInit.AppendLine(string.Format(" - Modo de instalação: {0}", VM.Info.Type));
            logInit.AppendLine(string.Format(" - Realizar restauração de base: {0}", VM.Info.RestoreBackup));
            logInit.AppendLine(" - Produtos selecionados para instalação:");

            //Recuperar a referencia do produto
            foreach (var linha in VM.Info.Produtos)
            {
                foreach (var p in linha.Members)
                {
                    dynamic produtoStatus = Status.Produto[p.Status.ToString()];
                    logInit.AppendLine("          " + p.Name + " - " + p.Versao);

                    grdProgressInstallation.Items.Add(new
                    {
                        nome = p.Name,
                        versao = p.Versao,
                        icon = produtoStatus.icon,
                        descricao = produtoStatus.descricao
                    });
                }
            }

            logger.Info(logInit.ToString());
        }

        /// <summary>
        /// TotalProdutos is counted before the library line is filtered. A library member skipped
        /// as already installed is reported SUCESSO, which counts it as finished. Example: two
        /// library members, one already current, gives one immediate SUCESSO and one download.
        /// </summary>
        private void StartProductsInstall()
        {
            List<LinhaProduto> produtosAInstalar = VM.Info.Produtos;

            TotalProdutos = produtosAInstalar.Aggregate(0, (i, a) => i + a.Members.Count);

            LinhaProduto libLine = produtosAInstalar.FirstOrDefault(p => p.Name == LINHAS.LIB);
            if(libLine != null) 
            {
                // Only the two named library packages are checked against the registry; every
                // other member is kept.
                libLine.Members = libLine.Members.FindAll((p) =>
                {
                    if (p.Name == "BIBLIOTECA_612" || p.Name == "BIBLIOTECA_710") 
                    {
                        string libName = p.Name == "BIBLIOTECA_612" ? "Biblioteca" : "Bibliotecas 710";
                        // On a 64-bit system the key is read under WOW6432Node, the 32-bit
                        // registry view.
                        string keyValues = "SOFTWARE" + (Environment.Is64BitOperatingSystem ? "\\WOW6432Node" : "");
                        keyValues += "\\MELLEVIA\\Versoes\\Diamond";
                        string versionInstalled = Utils.GetRegeditValue(keyValues, libName) as string;
                        // The package is installed when no version is recorded or when
                        // Utils.VersionIsGreater finds the package newer.
                        bool packIsGreater = string.IsNullOrEmpty(versionInstalled) || Utils.VersionIsGreater(p.Versao, versionInstalled);

                        if (!packIsGreater) 
                        {
                            logger.Info("O aplicativo " + p.Name + " já se encontra instalado na versão $" + p.Versao + ".");
                            OnChangeStatusProduto(p, STATUS.SUCESSO);
                        }
                        return packIsGreater;
                    } 
                    else 
                    {
                        return true;
                    }
                });
            }

            // Not awaited; the download service's events drive installation from here on.
            Task.Run(() => downloadService.Download(produtosAInstalar));
        }

        /// <summary>
        /// Tries to connect; if that fails, starts a found PostgreSQL service and retries, then
        /// asks the user through a modal. Still unconnected means PostgreSQL is downloaded. Lines
        /// that support a default base and have no restore get one. Any exception ends in FALHA,
        /// which still marks configuration done.
        /// </summary>
        private async Task StartPostgreSQLConfiguration() 
        {
            List<LinhaProduto> linhasProdutosAInstalar = VM.Info.Produtos;
            List<RestoreInfo> restoreInfo = VM.Info.RestoresInfo;
            try 
            {
                string postgresExe = string.Empty;
                string defaultDatabaseExe = string.Empty;
                var connected = await databaseService.TryConnect();

                //Caso não consiga conectar, mas encontre o serviço do postgres, realizar o start do serviço
                if (!connected) 
                {
                    var serviceFound = databaseService.TryFoundAndStartPostgresService();

                    if (serviceFound) connected = await databaseService.TryConnect();

                    //Caso encontre o serviço, mas ainda não conseguiu a conexão, abrir um modal para digitar as configurações de conexão
                    if (serviceFound && !connected)
                    {
                        MessageBox.Show("Precisamos confirmar sua conexão com o banco de dados", "Atenção", MessageBoxButton.OK);
                        ModalDatabaseConnection modal = new ModalDatabaseConnection(databaseService);
                        modal.ShowDialog();
                        // A modal closed without a result counts as not connected.
                        connected = modal.DialogResult.HasValue && modal.DialogResult.Value;
                    }
                }

                //Caso não consiga conectar, realizar o download do postgres
                if (!connected) postgresExe = await downloadService.DownloadPostgres(OnChangeStatusPostgreSQL);

                //Fazer o donwload e instalação de uma possível base default
                List<string> linhasToInstallDefaultBase = new List<string>();
                linhasProdutosAInstalar.ForEach((linha)=> {
                    bool linhaContainsDefaultDB = LINHAS.AVAILABLE_FOR_POSTGRES.Contains(linha.Name);
                    // A line has a restore when any entry for that line has Restore set to true.
                    bool linhaHasDBToRestore = restoreInfo.Exists(r => r.LinhaSistema == linha.Name && r.Restore.HasValue && r.Restore.Value == true);

                    if (linhaContainsDefaultDB && !linhaHasDBToRestore)
                    {
                        linhasToInstallDefaultBase.Add(linha.Name);
                    }
                });
                if (linhasToInstallDefaultBase.Count > 0) 
                {
                    // Installing a default base means the user must confirm credentials before the
                    // page finishes.
                    IsNecessaryConfirmCredentials = true;
                    defaultDatabaseExe = await downloadService.DownloadDefaultDatabase(OnChangeStatusPostgreSQL);
                }

                if (!string.IsNullOrEmpty(postgresExe))
                {
                    OnChangeStatusPostgreSQL( STATUS_DB.INSTALANDO, "Instalando Postgres");
                    // PostgreSQL is installed before any default base.
                    installService.Install(postgresExe, "/VERYSILENT", true);
                }

                linhasToInstallDefaultBase.ForEach((linha) =>
                {
                    OnChangeStatusPostgreSQL(STATUS_DB.INSTALANDO, "Instalando Base " + linha);
                    // One downloaded installer serves every line; only the parameters built for
                    // each line differ.
                    string param = databaseService.ConfigureDefaultDatabaseParams(linha);
                    installService.Install(defaultDatabaseExe, param, true);
                });

                OnChangeStatusPostgreSQL(STATUS_DB.SUCESSO);

            } 
            catch (Exception error) 
            {
                logger.Error(error, "Falha ao realizar a instalação/configuração do postgres");
                OnChangeStatusPostgreSQL(STATUS_DB.FALHA);
            }
        }

        /// <summary>
        /// Fallback when a line's restore fails. It reports on the restore panel and returns false
        /// on any exception instead of throwing, so StartRestore can record the error.
        /// </summary>
        private async Task<bool> InstallDefaultBase(string lineSystem) {
            try {
                this.IsNecessaryConfirmCredentials = true;

                logger.Info("Configurando a base padrão para a linha " + lineSystem);
                if (string.IsNullOrEmpty(this.defaultDbEXE)) this.defaultDbEXE = await downloadService.DownloadDefaultDatabase(OnChangeStatusRestore);
                this.OnChangeStatusRestore(STATUS_DB.INSTALANDO, "Restaurando a base padrão");
                string param = databaseService.ConfigureDefaultDatabaseParams(lineSystem);
                installService.Install(defaultDbEXE, param, true);
                return true;
            } catch (Exception ex) {
                logger.Error(ex, "Falha ao configurar a base padrão para a linha " + lineSystem);
                return false;
            }
        }

        /// <summary>
        /// Restores selected entries one after another on the thread pool. Every failure path falls
        /// back to the default base. The final status is FALHA only if some fallback also failed; a
        /// failed restore whose default base succeeded still ends in SUCESSO.
        /// </summary>
        private async Task StartRestore()
        {
            this.OnChangeStatusRestore(STATUS_DB.INSTALANDO);
            bool hasError = false;
            // Example: three entries where the second throws and its default base fails gives
            // hasError true and a final FALHA.
            var toRestore = this.restoreInfo.FindAll(ri => ri.Restore.HasValue && ri.Restore.Value);

            await Task.Run(async () =>
            {
                foreach (var restore in toRestore)
                {
                    try
                    {
                        // A backup with no database name gets one from the line, so line "folha"
                        // restores into "MELLEVIA_FOLHA".
                        if (string.IsNullOrEmpty(restore.Backup.Database)) restore.Backup.Database = "MELLEVIA_" + restore.LinhaSistema.ToUpper();

                        // Progress goes through OnChangeStatusRestore, which marshals to the UI
                        // thread.
                        bool restoreIsDone = await databaseService.Restore(this.crm, restore, this.OnChangeStatusRestore);

                        // A line whose backup and default base both failed keeps the final status
                        // as FALHA, whatever the later backups do.
                        if (!restoreIsDone)
                        {
                            bool defaultIsDone = await InstallDefaultBase(restore.LinhaSistema);
                            hasError |= !defaultIsDone;
                        }
                    }
                    catch (BackupRestoreException error)
                    {
                        logger.Error(error, $"Falha ao restaurar o backup do {restore.LinhaSistema} - {restore.Backup}");

                        // For a BackupRestoreException the user is told before the default base is
                        // installed; for other exceptions the default base is installed first and
                        // the warning follows.
                        MessageBox.Show(
                            $"{error.Message}\n\nVamos restaurar a base padrão para que você consiga acessar o sistema.",
                            "Erro na restauração do backup",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error
                        );

                        bool defaultIsDone = await InstallDefaultBase(restore.LinhaSistema);
                        hasError |= !defaultIsDone;
                    }
                    catch (Exception error)
                    {
                        logger.Error(error, $"Falha ao restaurar o backup do {restore.LinhaSistema} - {restore.Backup}");

                        bool defaultIsDone = await InstallDefaultBase(restore.LinhaSistema);
                        hasError |= !defaultIsDone;

                        MessageBox.Show(
                            "Não conseguimos restaurar sua base usando o arquivo de backup selecionado.\n\n" +
                            "Será necessário realizar essa restauração pelo Mellevia Backup.\n\n" +
                            "Até lá, restauramos a base padrão para que você consiga acessar o sistema.",
                            "Atenção - Base padrão restaurada",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning
                        );
                    }
                }
            });

            // Either status sets RestoreDbOK, which lets CheckFinish complete.
            this.OnChangeStatusRestore(hasError ? STATUS_DB.FALHA : STATUS_DB.SUCESSO);
        }

        /// <summary>
        /// Removes panels by position, so the database card must be the last child of pageAndamento
        /// and the restore panel the last child of gridBancoDados.
        /// </summary>
        private async Task DatabaseConfiguration() {
            if (VM.Info.Type == MachineType.Workstation)
            {
                // Workstations drop the database card, enlarge the product card and grid, and mark
                // database and restore as done.
                pageAndamento.Children.RemoveAt(pageAndamento.Children.Count -1);
                CardProdutos.Height = 400;
                grdProgressInstallation.Height = 330;
                ConfigDbOK = true;
                RestoreDbOK = true;
            }
            else 
            {
                if (!VM.Info.RestoreBackup) {
                    gridBancoDados.Children.RemoveAt(gridBancoDados.Children.Count - 1);
                    RestoreDbOK = true;
                }

                await StartPostgreSQLConfiguration();
            }
        }

        private void ConfirmCredentials() {
            // AwaitConfirCredentials keeps a second modal from opening while one is shown; a modal
            // closed without confirming clears it, so the next check opens it again.
            if (!this.IsNecessaryConfirmCredentials || this.AwaitConfirCredentials) return;
            this.AwaitConfirCredentials = true;
            var modal = new ModalConfirmCredentialsDefaultDatabase();
            modal.ShowDialog();
            // A modal closed without a result counts as not confirmed.
            this.ConfirCredentialsIsDone = modal.DialogResult.HasValue && modal.DialogResult.Value;
            this.AwaitConfirCredentials = this.ConfirCredentialsIsDone;
        }

        /// <summary>
        /// Runs on the UI thread through the watcher's Dispatcher.Invoke.
        /// </summary>
        private void CheckFinish() 
        {
            // Once this stays true, the watcher loop stops.
            InstalacaoFinalizada = AllProductsInstalled && ConfigDbOK && RestoreDbOK;

            if (InstalacaoFinalizada) 
            {
                // Dispatcher.Invoke is synchronous, so the watcher thread blocks while this modal
                // is open.
                ConfirmCredentials();

                // When a default base was installed, completion needs the credential modal to have
                // returned true; until then the watcher goes on and opens it again.
                InstalacaoFinalizada = !IsNecessaryConfirmCredentials || ConfirCredentialsIsDone;
                if (InstalacaoFinalizada) {
                    btnFechar.IsEnabled = InstalacaoFinalizada;
                    lblStatusInstalacao.Content = "Instalação concluída!";
                    btnAbrirLogs.Visibility = Visibility.Visible;
                    // Close is enabled and the logs button shown before the view model moves to
                    // the next view.
                    VM.NextView();
                }
            }
        }

        /// <summary>
        /// Waits 5 seconds before the first check, then checks about every 2.5 seconds until
        /// finished.
        /// </summary>
        private void DoCheckToFinish()
        {
            Thread.Sleep(5000);

            while (!InstalacaoFinalizada)
            {
                Dispatcher.Invoke(() =>
                {
                    CheckFinish();
                });

                _AREvt.WaitOne(2500, true);
            }
        }

        /// <summary>
        /// A new Thread is a foreground thread by default, so it keeps the process alive until the
        /// loop ends or the thread is aborted.
        /// </summary>
        private void WatchInstallProcess()
        {
            _AREvt = new AutoResetEvent(false);
            ThreadCheckToFinish = new Thread(DoCheckToFinish);
            ThreadCheckToFinish.Priority = ThreadPriority.Normal;
            ThreadCheckToFinish.Start();
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            //Matar a thread de verificação ao fechar a janela
            if (ThreadCheckToFinish != null)
                ThreadCheckToFinish.Abort();

            // The watcher is aborted first, so it stops invoking on this view's dispatcher.
            VM.CloseApplication();
        }

        private void btnAbrirLogs_Click(object sender, RoutedEventArgs e)
        {
            // Opens Windows Explorer with the log file path as its argument.
            Process.Start("explorer.exe", LoggerService.LOG_FILE_PATH);
        }
    }
}
