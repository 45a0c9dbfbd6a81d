/*
 * Resolves the installer's data folder and its downloads folder, whose path is stored in the
 * registry. GetDirerorioDownloads prefers the registry path, forcing its last segment to be
 * Installer-Downloads and saving the corrected path back. Otherwise it falls back to an
 * Installer-Downloads folder under CaminhoPadrao.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Newtonsoft.Json;
using NLog;

namespace Installer.Services {
    class ConfiguracaoService {
        static NLog.ILogger logger = LoggerService.GetLogger<ConfiguracaoService>();
        private static readonly string KEYPATH_CAMINHO_INSTALADOR = "SOFTWARE\\Mellevia\\Updater";
        private static readonly string KEYNAME_CAMINHO_INSTALADOR = "installer_files_path";

        /// <summary>
        /// Uses a folder under CommonApplicationData; creating a random temp file with
        /// DeleteOnClose proves the folder is writable, and any failure falls back to
        /// AppContext.BaseDirectory. The returned path ends with a backslash, which
        /// GetDirerorioDownloads relies on when appending.
        /// </summary>
        public static string CaminhoPadrao()
        {
            try
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Mellevia\\Cirrus\\Installer\\";
                var dirInfo = new DirectoryInfo(folder);
                if (!dirInfo.Exists)
                    dirInfo.Create();
                //Garantir que o usuário posso escrever na pasta.
                using (var tempFile = File.Create(Path.Combine(folder, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose)) ;

                return folder;
            }
            catch(Exception err)
            {
                logger.Error(err, "Erro ao consultar o diretório padrão.");
                return AppContext.BaseDirectory;
            }
        }

        public static string GetDirerorioDownloads()
        {
            try
            {
                var caminhodados = Utils.GetRegeditValue(KEYPATH_CAMINHO_INSTALADOR, KEYNAME_CAMINHO_INSTALADOR) as string;
                if (!string.IsNullOrEmpty(caminhodados))
                {
                    // CreateDirectory also succeeds on an existing folder. For a stored path like
                    // D:\Dados, D:\Dados\Installer-Downloads is created and saved back, so later
                    // reads skip this step.
                    var dir = Directory.CreateDirectory(caminhodados);
                    if (dir.Name != "Installer-Downloads")
                    {
                        dir = dir.CreateSubdirectory("Installer-Downloads");
                        caminhodados = dir.FullName;
                        SaveDiterorioDownloads(caminhodados);
                    }
                    return caminhodados;
                }

            }
            catch(Exception err)
            {
                logger.Error(err, "Falha ao obter/criar diretório configurado de downloads, utilizando diretório padrão.");
            }

            // Reached when the registry value is empty or missing, or reading or creating it
            // failed.
            string caminho = CaminhoPadrao() + "Installer-Downloads\\";

            Directory.CreateDirectory(caminho);

            return caminho;
        }

        /// <summary>
        /// Appends Installer-Downloads unless the path already ends in it, creating that folder if
        /// needed, then stores the result in the registry and returns it.
        /// </summary>
        public static string SaveDiterorioDownloads(string caminhoNovo)
        {
            var dir = new DirectoryInfo(caminhoNovo);
            if (dir.Name != "Installer-Downloads")
            {
                caminhoNovo += "\\Installer-Downloads";
                if (!Directory.Exists(caminhoNovo))
                    dir.CreateSubdirectory("Installer-Downloads");
            }

            Utils.SetRegeditValue(KEYPATH_CAMINHO_INSTALADOR, KEYNAME_CAMINHO_INSTALADOR, caminhoNovo);

            return caminhoNovo;
        }
    }
}
