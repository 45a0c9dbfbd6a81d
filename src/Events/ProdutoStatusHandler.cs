/*
 * Callback carrying a product, its STATUS and an optional description.
 */
using Installer.Model;

namespace Installer.Events
{
    public delegate void ProdutoStatusHandler(Produto produto, STATUS status, string descricao = null);
}
