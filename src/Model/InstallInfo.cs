/*
 * Gathers the choices for one installation run: product lines, machine type, restore options and
 * database settings. The constructor creates the lists and DatabaseInfo, and their setters are
 * private, so callers fill them but never replace them.
 */
using System.Collections.Generic;

namespace Installer.Model
{
    internal class InstallInfo
    {
        public List<LinhaProduto> Produtos { get; private set; }
        public MachineType Type { get; set; }
        public bool RestoreBackup { get; set; }
        public List<RestoreInfo> RestoresInfo { get; private set; }
        public Database DatabaseInfo { get; private set; }

        public InstallInfo()
        {
            Produtos = new List<LinhaProduto>();
            RestoresInfo = new List<RestoreInfo>();
            DatabaseInfo = new Database();
        }
    }
}
