/*
 * Two restore kinds, in which the declaration order makes CLOUD 0 and LOCAL 1.
 */
namespace Installer.Model
{
    public enum RestoreType
    {
        CLOUD,
        LOCAL
    }
}
