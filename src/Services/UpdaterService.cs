/*
 * Decides whether the updater service must be installed by asking the locally running service for
 * its version and comparing it with the minimum version in the published settings.
 */
using Installer.Classes;
using Installer.Dto;
using Installer.Exceptions;
using Newtonsoft.Json;
using NLog;
using System;
using System.Threading.Tasks;

namespace Installer.Services
{
    public class UpdaterService
    {
        private static readonly ILogger logger = LoggerService.GetLogger<UpdaterService>();

        private async Task<UpdaterStatus> LocalServiceInstalled()
        {
            try
            {
                var result = await Requests.PostAsync("http://127.0.0.1:8766/json-webscript/statusupdater", "");
                return JsonConvert.DeserializeObject<UpdaterStatus>(result);
            }
            catch(Exception e)
            {
                logger.Error(e, "Erro ao tentar localizar o serviço do Updater");
                // Any failure, including no service listening, is treated as not installed.
                return null;        
            }
        }

        public async Task<Boolean> NeedInstall()
        {
            var settings = SettingsService.GetSettings();
            var updater = await LocalServiceInstalled();

            if (updater == null)
                return true;

            logger.Info($"Updater -> versao instalada {updater.StatusUpdaterResult.Configuracao.Versao}, versão liberada {settings.minUpdater}");
            // True only when the required minimum is strictly higher: a minimum of 2.5.0 against
            // an installed 2.4.9 needs an install, and equal versions do not.
            return Utils.VersionIsGreater(settings.minUpdater, updater.StatusUpdaterResult.Configuracao.Versao);
        }
    }
}
