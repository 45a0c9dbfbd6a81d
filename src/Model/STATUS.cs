/*
 * Five status names that Status.Tabela pairs with descriptions by position.
 */
namespace Installer.Model
{
    public enum STATUS
    {
        AGUARDANDO,
        BAIXANDO,
        INSTALANDO,
        SUCESSO,
        FALHA
    }
}
