/*
 * Pairs one line name with the list of its ProdutoDto entries.
 */
using System.Collections.Generic;

namespace Installer.Dto
{
    public class ClienteProdutosDto
    {
        public string linha { get; set; }
        public List<ProdutoDto> produtos { get; set; }
    }
}
