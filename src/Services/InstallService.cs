/*
 * Runs product installers in the background one at a time and reports each result through
 * OnProdutoStatus. Queue starts a task per product that waits on a named semaphore and picks
 * silent-install arguments by product line and name. It then launches the installer and maps a
 * zero exit code to SUCESSO and anything else, timeout included, to FALHA.
 */
using Installer.Events;
using Installer.Exceptions;
using Installer.Model;
using NLog;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Installer.Services
{
    public class InstallService
    {
        private static readonly ILogger logger = LoggerService.GetLogger<InstallService>();
        private Semaphore semaphore;
        private Boolean isServer;

        public event ProdutoStatusHandler OnProdutoStatus;

        public InstallService(Boolean isServer)
        {
            this.isServer = isServer;
            // A named semaphore with one slot is shared across the machine, so installs run one at
            // a time across every process that opens the 'InstallerApp' name, not just this
            // instance.
            this.semaphore = new Semaphore(1, 1, "InstallerApp");
        }

        public void Queue(Produto produto, String linha, String fullPath)
        {
            Task.Factory.StartNew(() => {
                this.semaphore.WaitOne();
                InstallProduto(produto, linha, fullPath);
                this.semaphore.Release();
            });
        }

        private void InstallProduto(Produto produto, String linha, String fullPath)
        {
            // SHOP and any line not handled below get empty arguments, and DNT products matching
            // neither prefix keep the empty string too.
            String args = (linha == LINHAS.PACK || linha == LINHAS.IMMOBILE) ? "/inst /silent" : "";

            if (linha == LINHAS.DNT)
            {
                if (produto.Name.StartsWith("Mellevia Backup"))
                {
                    args = "/SP /VERYSILENT /SUPPRESSMSGBOXES /COMPONENTS=\"";
                    // Server machines also get the service component; other machines install only
                    // the desktop component.
                    args += (isServer) ? "service,desktop\"" : "desktop\"";
                }
                else if (produto.Name.StartsWith("Updater_Full"))
                {
                    args = "/VERYSILENT";
                }
            }
            else if (linha == LINHAS.LIB)
            {
                args = "/inst /verysilent";
            }

            try
            {
                // SHOP installers are waited on with no time limit; every other line is bounded by
                // the timeout in Install.
                Install(fullPath, args, (linha != LINHAS.SHOP));
                OnProdutoStatus(produto, STATUS.SUCESSO, null);
            }
            catch (Exception e)
            {
                logger.Error(e, "Falha ao realizar a instalação do aplicativo " + produto.Name);
                OnProdutoStatus(produto, STATUS.FALHA, null);
            }
        }

        public void Install(String fullPath, String args, Boolean useTimeout = true)
        {
            using Process processProduct = Process.Start(fullPath, args);

            if (useTimeout)
            {
                // 600,000 ms is ten minutes.
                int timeoutMilliseconds = 600000;
                processProduct.WaitForExit(timeoutMilliseconds);
            }
            else
            {
                processProduct.WaitForExit();
            }

            // After a timed wait the process may still be running; that is reported as a timeout
            // before any exit code is read.
            if (processProduct.HasExited == false)
            {
                throw new InstallTimeoutException();
            }

            if (processProduct.ExitCode != 0)
                throw new Exception($"O instalador {fullPath} terminou com o código {processProduct.ExitCode}");
        }
    }
}
