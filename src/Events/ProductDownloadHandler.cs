/*
 * Per-product callback; DownloadProduto reports BAIXANDO progress through it with exePath null.
 */
using Installer.Model;

namespace Installer.Events
{
    public delegate void ProductDownloadHandler(STATUS status, string descricao, Produto produto, string linha, string exePath);
}
