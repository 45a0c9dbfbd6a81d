/*
 * Runs the installer's start screen. When the screen loads, it calls the settings service twice:
 * once to find out whether the network path works, and once to see whether a newer installer build
 * exists. If the user declines help or must update, it closes through the ViewModel. The confirm
 * button makes the user close listed running processes, retries the connectivity probe if it
 * failed, checks the CRM and CPF/CNPJ boxes, and has AutenticacaoService validate the client. An
 * e-mail login path does the same job. Both paths stop clients flagged Inadimplente and otherwise
 * pass the Cliente to the ViewModel's GoToMain.
 */
using Installer.Model;
using Installer.Services;
using Installer.Exceptions;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Installer.ViewModels;
using Installer.Classes;
using Installer.Dto;

namespace Installer.Views
{
    /// <summary>
    /// Interaction logic for StartView.xaml
    /// </summary>
    public partial class StartView : UserControl
    {
        /// <summary>
        /// Shared by every instance, since it is static.
        /// </summary>
        private static ILogger logger = LoggerService.GetLogger<StartView>();
        /// <summary>
        /// Created in the constructor and used by both login paths: the button validates through it
        /// and the e-mail label logs in through it.
        /// </summary>
        private AutenticacaoService autenticacao;
        /// <summary>
        /// Stays false until the Loaded handler runs. The button handler reads it to decide whether
        /// the connectivity probe has to be repeated before validating.
        /// </summary>
        private bool InternetIsOn = false;

        /// <summary>
        /// Subscribes to Loaded rather than probing here, so any message box shows once the control
        /// is on screen and DataContext can be cast to the ViewModel.
        /// </summary>
        public StartView()
        {
            InitializeComponent();
            Loaded += StartView_Loaded;
            autenticacao = new AutenticacaoService();
        }

        private void StartView_Loaded(object sender, RoutedEventArgs e)
        {
            // The probe must come first: if the user answers No to the blocking dialog, the window
            // is closed before the version check runs.
            InternetIsOn = CheckInternetConnection();
            NewVersionAvailable();
        }

        /// <summary>
        /// Treats a successful SettingsService.GetSettings call as proof of connectivity and
        /// returns true. The returned settings are discarded here.
        /// </summary>
        private bool CheckInternetConnection()
        {
            try
            {
                SettingsService.GetSettings();

                return true;
            }
            catch (APIProxyRequiredException ex)
            {
                logger.Error(ex, ex.Message);

                string msg = $"Identificamos um bloqueio que impede prosseguir com a instalação.\n\n" +
                             $"Essa situação pode ocorrer pelos seguintes motivos:\n\n" +
                             $"- Bloqueios gerados por Firewall, Proxy, Antívirus, Warsaw e ou Malwares.\n\n" +
                             $"Deseja obter ajuda?";
                // No closes the window through the ViewModel. Yes opens the help page and stays on
                // screen. Both answers return false, so the button handler probes again on its
                // next click.
                var result = MessageBox.Show(msg, "Atenção", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.No)
                {
                    var viewModel = (ViewModel)DataContext;
                    viewModel.Close();

                    return false;
                }
                
                Process.Start(@"https://help.example/ai/bloqueio-por-firewall-proxy-antivirus");
                return false;
            }
            catch (Exception e)
            {
                logger.Error(e, $"Erro ao capturar as configurações gerais");
                return false;
            }
        }

        /// <summary>
        /// Fetches the settings again, independently of the connectivity probe, so if that call
        /// throws, the failure is logged and the user simply stays on the start screen.
        /// </summary>
        private void NewVersionAvailable()
        {
            try
            {
                string currenteVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                var settings = SettingsService.GetSettings();

                // Utils.VersionIsGreater decides whether the server's version string is newer than
                // this assembly's version. When it is, the user can only click OK, the download
                // page opens and the window closes.
                if (Utils.VersionIsGreater(settings.version, currenteVersion))
                {
                    string msg = $"Uma nova versão ({settings.version}) do Installer está disponível para download.\n\n" +
                               $"Clique em OK para baixar.";
                    MessageBox.Show(msg, "Atenção", MessageBoxButton.OK, MessageBoxImage.Information);

                    Process.Start(@"https://www.downloads.example/installer");
                    var viewModel = (ViewModel)DataContext;
                    viewModel.Close();
                }
            }
            catch (Exception e)
            {
                logger.Error(e, $"Erro ao consultar atualização disponível");
            }
        }


        /// <summary>
        /// Runs four gates in order, and each one can stop the click: running processes,
        /// connectivity, input format, and reserved values. Only then is the remote validation
        /// called.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //verifica se precisa fechar algum sistema
            if (MelleviaProcessRunning())
                return;            

            // Repeats the probe lazily, only while the earlier result was false. Once it succeeds,
            // later clicks skip the network call.
            if (!InternetIsOn)
            {
                InternetIsOn = CheckInternetConnection();
                if (!InternetIsOn)
                    return;
            }
            
            var environmentIsMelleviaCloud = Utils.IsEnvMelleviaCloud();

            // The CRM is always checked. The CPF/CNPJ is checked only outside the environment that
            // Utils.IsEnvMelleviaCloud detects, so in that environment the document box may be
            // left empty.
            if (!IsValidCRM(inputCRM.Text) || ((!environmentIsMelleviaCloud) && (!IsValidCPFCNPJ(inputCPFCNPJ.Text))))
            {
                var message = "CRM ou CNPJ inválido";
                MessageBox.Show(message, "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Cancel);
            }
            else if (inputCRM.Text == "900000" || inputCPFCNPJ.Text == "36462778000160")
            {
                // These two literal inputs are refused here, even though they passed format
                // validation.
                var message = "O uso do código 900000 não é permitido";
                MessageBox.Show(message, "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Cancel);
            }
            else
            {
                try
                {
                    logger.Info($"Validando cliente CRM {inputCRM.Text} - documento {inputCPFCNPJ.Text}");
                    // The same cloud flag is forwarded, so the service can treat a missing
                    // document accordingly.
                    var cliente = autenticacao.Validate(inputCRM.Text, inputCPFCNPJ.Text, environmentIsMelleviaCloud);

                    if(cliente.Inadimplente) {
                        MessageBox.Show("Verificamos que há uma pendência administrativa em sua licença. Por favor entre em contato com a nossa Administração", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Cancel);
                        return;
                    }

                    // If the returned Cliente has no CodigoCRM, the click ends with no message and
                    // no navigation.
                    if (!string.IsNullOrWhiteSpace(cliente.CodigoCRM))                        
                        ClientValidationComplete(cliente);
                }
                catch (ClientNotFoundException cliEx)
                {
                    // ClientNotFoundException carries the code it failed to find, which appears in
                    // the message.
                    logger.Error(cliEx, cliEx.Message);
                    var message = $"Poxa, não encontrei o código {cliEx.codigoCRM} aqui no cadastro.\n\n" +
                                  $"Mas você pode conferir e tentar novamente ou entrar usando e-mail e senha.";
                    MessageBox.Show(message, "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Cancel);
                }
                catch (ClientInvalidException cliEx)
                {
                    logger.Error(cliEx, cliEx.Message);
                    var message = $"Poxa! {cliEx.Message}\n\n" +
                                  $"Mas você pode conferir e tentar novamente ou entrar usando e-mail e senha.";
                    MessageBox.Show(message, "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Cancel);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, $"Falha validação cliente");
                    MessageBox.Show("Ops, não consegui acessar a minha nuvem e consultar seu cadastro, acredito que vou precisar de ajuda!", "Atenção", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
                }
            }
        }

        /// <summary>
        /// Returns true when installation must not continue: the user refused to close the listed
        /// processes, or one of them could not be killed. It returns false when none were found or
        /// every Kill call returned without throwing.
        /// </summary>
        private bool MelleviaProcessRunning()
        {
            Process[] processlist = Process.GetProcesses();

            List<Process> melleviaProcs = new List<Process>();
            string nomesSistemas = "";
            foreach (var process in processlist)
            {
                // Names are compared case-insensitively. A process is collected only if its name
                // matches an entry in SISTEMAS_MELLEVIA.
                if (!Constants.SISTEMAS_MELLEVIA.Exists(s => s.ToUpperInvariant() == process.ProcessName.ToUpperInvariant()))
                {
                    continue;
                }

                melleviaProcs.Add(process);
                nomesSistemas += process.ProcessName + "\n";
            }

            // No matching process means no prompt at all.
            if (melleviaProcs.Count == 0)
                return false;

            var result = MessageBox.Show($"Para fazer a instalação é necessário que os seguintes sistemas sejam fechados:\n\n" + nomesSistemas + "\nDeseja que o instalador feche os sistemas acima?",
                "Atenção", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result == MessageBoxResult.No)
                return true;
            
            // Kills stop at the first failure, so any processes after it in the list are left
            // running. The warning tells the user to close that one manually.
            var processNaoFechado = false;
            foreach(var procAtivo in melleviaProcs) {

                try{

                    procAtivo.Kill();

                } catch(Exception ex) {

                    processNaoFechado = true;

                    logger.Error(ex, $"Falha ao fechar o sistema {procAtivo.ProcessName}");
                    MessageBox.Show($"Ops, não consegui fechar o sistema {procAtivo.ProcessName}. Será necessário fechá-lo manualmente!",
                            "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Cancel);
                    break;
                }
            }

            return processNaoFechado;
        }

        /// <summary>
        /// Validates the text as it would look after the keystroke. For example, with "123456"
        /// already typed, the key "7" gives "1234567", which is rejected and the key is swallowed.
        /// </summary>
        private void ValidationCRMTextBox(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsValidCRM(inputCRM.Text + e.Text);
        }

        /// <summary>
        /// A non-empty, all-digit string is accepted only if it has at most six characters. The
        /// length limit is dropped whenever the CRM box has a selected range, so a typed or pasted
        /// value can replace a selection.
        /// </summary>
        private bool IsValidCRM(string crm)
        {
            if (string.IsNullOrEmpty(crm))
                return false;

            Regex regex = new Regex("[^0-9]+");
            if (regex.IsMatch(crm))
                return false;

            if (inputCRM.SelectionLength == 0 && crm.Length > 6)
                return false;

            return true;
        }

        /// <summary>
        /// Pasting non-text data is cancelled outright. Text is cancelled unless it passes the same
        /// CRM check used for keystrokes.
        /// </summary>
        private void TextBoxCRMPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                string text = (String)e.DataObject.GetData(typeof(String));
                if (!IsValidCRM(text)) e.CancelCommand();
            }
            else e.CancelCommand();
        }

        /// <summary>
        /// Only the typed characters are passed. IsValidCPFCNPJ estimates the resulting length from
        /// the box's current contents.
        /// </summary>
        private void ValidationCPFCNPJTextBox(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsValidCPFCNPJ(e.Text);
        }

        /// <summary>
        /// Strips non-digits and rejects an empty result. It then estimates the final length and
        /// allows at most 14 digits.
        /// </summary>
        private bool IsValidCPFCNPJ(string text)
        {
            Regex regex = new Regex("[^0-9]+");
            var textoSemMascara = regex.Replace(text, "");
            if (string.IsNullOrEmpty(textoSemMascara))
                return false;

            var textSize = inputCPFCNPJ.Text.Length;
            // When called with the box's own digit-only text, the length is used as is. For a
            // keystroke or paste, the selection is assumed to be replaced. Example: box
            // "1234567890123" (13 chars) with no selection plus typed "45" gives 13 - 0 + 2 = 15,
            // which is rejected.
            if (inputCPFCNPJ.Text != textoSemMascara)
                textSize = inputCPFCNPJ.Text.Length - inputCPFCNPJ.SelectionLength + textoSemMascara.Length;

            if (textSize > 14)
                return false;

            return true;
        }

        private void TextBoxCPFCNPJPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                string text = (String)e.DataObject.GetData(typeof(String));
                if (!IsValidCPFCNPJ(text)) e.CancelCommand();
            }
            else e.CancelCommand();
        }

        /// <summary>
        /// Removes any non-digit that got past the input handlers and moves the caret to the end.
        /// Because of this, editing in the middle of the text leaves the caret at the end.
        /// </summary>
        private void inputCPFCNPJ_TextChanged(object sender, TextChangedEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");            
            var text = inputCPFCNPJ.Text;            
            inputCPFCNPJ.Text = regex.Replace(text, "");
            inputCPFCNPJ.SelectionStart = inputCPFCNPJ.Text.Length;
        }

        /// <summary>
        /// Logs in by e-mail instead of the CRM and document. A null Cliente, for example when the
        /// login is not completed, ends the handler silently.
        /// </summary>
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                logger.Info("Iniciada autenticação de cliente por e-mail");                
                var cliente = autenticacao.LoginWithEmail(null);
                
                if(cliente != null) {

                    if(cliente.Inadimplente) {
                        MessageBox.Show("Verificamos que há uma pendência administrativa em sua licença. Por favor entre em contato com a nossa Administração", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Cancel);
                        return;
                    }                        

                    // The returned value is discarded. This call only matters for the exceptions
                    // it may throw, which the handlers below turn into messages. The cloud flag is
                    // always false on this path.
                    autenticacao.Validate(cliente.CodigoCRM, cliente.Cnpj, false); 
                    ClientValidationComplete(cliente);
                }
            }
            catch (SubscribersNotFoundException ex)
            {
                logger.Error(ex, ex.Message);
                var message = $"Poxa, não encontrei nenhum o código de cliente vinculado ao seu email.\n\n" +
                              $"Mas você pode conferir e tentar novamente ou entrar usando seu código de cliente e seu documento (CPF/CNPJ/CEI).";
                MessageBox.Show(message, "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Cancel);
            }
            catch (ClientNotFoundException ex)
            {
                logger.Error(ex, ex.Message);
                var message = $"Poxa, não encontrei o código {ex.codigoCRM} aqui no cadastro.\n\n" +
                              $"Mas você pode conferir e tentar novamente ou entrar usando seu código de cliente e seu documento (CPF/CNPJ/CEI).";
                MessageBox.Show(message, "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Cancel);
            }
            catch (ClientInvalidException ex)
            {
                logger.Error(ex, ex.Message);
                var message = $"Poxa! {ex.Message}\n\n" +
                              $"Mas você pode conferir e tentar novamente ou entrar usando seu código de cliente e seu documento (CPF/CNPJ/CEI).";
                MessageBox.Show(message, "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Cancel);
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Falha na autenticação do cliente via passaporte");
                MessageBox.Show("Ops, não consegui acessar a minha nuvem e consultar seu cadastro, acredito que vou precisar de ajuda!", "Atenção", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
            }
        }

        /// <summary>
        /// Requires DataContext to be the ViewModel. Otherwise the cast throws, and in the button
        /// and e-mail handlers that exception reaches their general catch and shows the "cloud
        /// access" error.
        /// </summary>
        private void ClientValidationComplete(Cliente cliente)
        {
            logger.Info($"Cliente '{cliente.CodigoCRM} - {cliente.Nome}' autenticado com sucesso");
            var viewModel = (ViewModel)DataContext;
            viewModel.GoToMain(cliente);
        }
    }
}
