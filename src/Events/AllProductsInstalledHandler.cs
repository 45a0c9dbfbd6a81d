/*
 * Callback delegate that takes no arguments and returns nothing.
 */
namespace Installer.Events
{
    public delegate void AllProductsInstalledHandler();
}
