/*
 * Plain holder of a product's name and two identifiers, with no behavior.
 */
namespace Installer.Dto
{
    public class ProdutoDto
    {
        public string nome { get; set; }
        public long id_aplicativo_updc { get; set; }
        public string id_bimer { get; set; }
    }
}
