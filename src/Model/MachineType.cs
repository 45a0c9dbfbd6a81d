/*
 * Server sends the wizard to backup restore; Workstation goes straight to confirmation.
 */
namespace Installer.Model
{
    public enum MachineType
    {
        Server,
        Workstation
    }
}
