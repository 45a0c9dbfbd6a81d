/*
 * Groups products under a product line name and keeps the UI toggle button that stands for that
 * line.
 */
using Installer.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Installer.Model
{
    public class LinhaProduto : DependencyObject
    {
        public new String Name { get; private set; }
        public List<Produto> Members { get; set; }
        public ToggleButton Button { get; set; }

        public LinhaProduto(String name, List<Produto> members)
        {
            Name = name;
            Members = members;
        }

        /// <summary>
        /// Maps each product DTO through Produto.Create, which copies only the name and ids, so
        /// version, checksum, URL and IdVersao stay unset here.
        /// </summary>
        public static LinhaProduto Create(ClienteProdutosDto dto)
        {
            return new LinhaProduto(dto.linha, dto.produtos.Select(p => Produto.Create(p)).ToList());
        }
    }
}
