/*
 * Customer fields that AutenticacaoService.Validate deserializes from JSON and passes to
 * Cliente.Create.
 */
namespace Installer.Dto
{
    public class ClienteDto
    {
        public string idCrm { get; set; }
        public string codigoCRM { get; set; }
        public string nome { get; set; }
        public string cnpj { get; set; }
        public bool inadimplente { get; set; }
    }
}
