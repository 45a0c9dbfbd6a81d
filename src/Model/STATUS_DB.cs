/*
 * Database status names that match STATUS one for one, in name and order.
 */
namespace Installer.Model
{
    public enum STATUS_DB
    {
        AGUARDANDO,
        BAIXANDO,
        INSTALANDO,
        SUCESSO,
        FALHA
    }
}
