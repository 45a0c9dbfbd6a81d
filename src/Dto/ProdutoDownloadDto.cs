/*
 * Download entry per product; LoadProdutos matches it by id_aplicativo_updc and copies the
 * version, URL, checksum and version id.
 */
namespace Installer.Dto
{
    public class ProdutoDownloadDto
    {
        public long id_aplicativo_updc { get; set; }
        public string versao { get; set; }
        public long id_versao { get; set; }
        public string url_download { get; set; }
        public string checksum { get; set; }
    }
}
