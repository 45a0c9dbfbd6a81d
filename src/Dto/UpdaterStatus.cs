/*
 * Nested holders: StatusUpdaterResult leads to Configuracao, whose Versao string sits two levels
 * down.
 */
namespace Installer.Dto
{
    public class UpdaterStatus
    {
        public StatusUpdater StatusUpdaterResult { get; set; }

        public class StatusUpdater
        {
            public ConfiguracaoUpdater Configuracao { get; set; }
        }

        public class ConfiguracaoUpdater
        {
            public string Versao { get; set; }
        }
    }
}
