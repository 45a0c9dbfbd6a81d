/*
 * Loads installer settings from the published settings file and caches them in a static field. A
 * populated version marks the cache as loaded. Proxy failures are thrown to the caller, while any
 * other failure falls back to built-in defaults through UseDefault.
 */
using System;
using System.Net;
using System.Net.Http;
using NLog;
using Newtonsoft.Json;
using Installer.Dto;
using Installer.Exceptions;
using Installer.Classes;

namespace Installer.Services
{
    public class SettingsService
    {
        private static readonly ILogger logger = LoggerService.GetLogger<SettingsService>();
        private static SettingsDto settings = new SettingsDto();

        public static SettingsDto GetSettings()
        {
            // Only a non-empty version counts as loaded; a proxy exception leaves the field
            // unchanged, so the next call fetches again.
            if (!String.IsNullOrEmpty(settings.version))
                return settings;

            try
            {
                var settingsUrl = Utils.GetAmazonS3Url();
                var result = Requests.Get(settingsUrl, null);
                settings = JsonConvert.DeserializeObject<SettingsDto>(result);
            }

            catch (WebException e)
            {
                var status = (HttpWebResponse)e.Response;

                // Proxy authentication status 407 and TLS trust failures are raised as
                // APIProxyRequiredException instead of falling back to defaults.
                if (status?.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    throw new APIProxyRequiredException("Autenticação de proxy necessária");

                if(e.Status == WebExceptionStatus.TrustFailure)
                    throw new APIProxyRequiredException("Autenticação de proxy inválida");

                logger.Error(e, "Erro ao consultar as configurações publicadas na Amazon.");
                settings.UseDefault();
            }
            catch (Exception e)
            {
                logger.Error(e, "Erro ao consultar as configurações publicadas na Amazon.");
                settings.UseDefault();
            }

            return settings;
        }
    }
}
