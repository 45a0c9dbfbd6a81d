/*
 * Defines a downloadable product and the LINHAS table of product line codes, with their default
 * database names and the lines that can use Postgres.
 */
using Installer.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Installer.Model
{
    public class Produto : DependencyObject
    {
        public new String Name { get; set; }
        public String Versao { get; set; }
        public Int64 IdAplicativoUPDC { get; set; }
        public String IdBimer { get; set; }
        public STATUS Status { get; set; } = STATUS.AGUARDANDO;
        public String UrlDownload { get; set; }
        public String Checksum { get; set; }
        public Int64 IdVersao { get; set; }

        /// <summary>
        /// Only the name and the two application ids come from the DTO; Versao, UrlDownload,
        /// Checksum and IdVersao keep their defaults until set elsewhere.
        /// </summary>
        public static Produto Create(ProdutoDto dto)
        {
            return new Produto()
            {
                Name = dto.nome,
                IdAplicativoUPDC = dto.id_aplicativo_updc,
                IdBimer = dto.id_bimer
            };
        }
    }

    public static class LINHAS
    {
        /// <summary>
        /// Keys are the line codes declared below; using them before their declaration works
        /// because they are compile-time constants.
        /// </summary>
        public static readonly Dictionary<String, String> DEFAULT_DATABASES = new Dictionary<String, String>()
        {
            {PACK, "MELLEVIA_PACK"},
            {SHOP, "MELLEVIA_SHOP"},
            {IMMOBILE, "MELLEVIA_IMMOBILE"},
        };

        public static readonly String[] AVAILABLE_FOR_POSTGRES = new String[] { PACK, SHOP, IMMOBILE };

        public const string PACK = "PACK";
        public const string IMMOBILE = "IMMOBILE";
        /// <summary>
        /// The BIMER constant holds the code 'ERP', so lookups and comparisons use that value, not
        /// the constant's name.
        /// </summary>
        public const string BIMER = "ERP";
        public const string SHOP = "SHOP";
        public const string SPICE = "SPICE";
        public const string DNT = "DNT";
        public const string LIB = "LIB";

        public static Boolean IsDefault(String name)
        {
            // Trims and uppercases first, so ' pack ' counts as default; DNT and LIB return false,
            // and a null name throws.
            return new List<string>() { PACK, IMMOBILE, BIMER, SHOP, SPICE }.Contains(name.ToUpper().Trim());
        }
    }
}
