/*
 * Talks to the installer web service about a client's products. GetByCliente fetches the client's
 * product lines, waits until the service reports that the client's processing has finished and
 * returns the lines sorted by name. GetForDownload posts the chosen line's application ids and
 * returns download details. Both wrap any failure in APIComunicationException, adding the HTTP
 * status and, for 404 or 400, the response body to the message.
 */
using Installer.Dto;
using Installer.Exceptions;
using Installer.Model;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Installer.Services
{
    public class ProdutoService
    {
        private static readonly ILogger logger = LoggerService.GetLogger<ProdutoService>();

        public async Task<List<LinhaProduto>> GetByCliente(String crm)
        {
            try
            {
                Dictionary<String, String> parameters = new Dictionary<String, String>();
                parameters.Add("crm", crm);
                
                String json = await Classes.Requests.GetAsync(Utils.GetMSInstallerUrl() + "/api/installer/client/products", parameters);
                List<ClienteProdutosDto> response =  JsonConvert.DeserializeObject<List<ClienteProdutosDto>>(json);

                // Polling happens after the product list is read but before it is returned, so
                // callers get nothing until processing stops; errors from polling are wrapped like
                // any other.
                await WaitClientProcessFinish(crm);

                // Lines are sorted by name with the default string comparer, whatever order the
                // server used.
                return response.Select(r => LinhaProduto.Create(r)).OrderBy(l => l.Name).ToList();
            }
            catch (WebException webEx)
            {
                logger.Error(webEx, "Erro ao obter a lista de produtos do cliente");

                String error = "Não foi obter a lista produtos da licença, tente novamente mais tarde."; 
                // Response is null for failures with no HTTP reply, such as DNS or connection
                // errors, so only the generic message is used.
                var response = (HttpWebResponse) webEx.Response;

                if (response != null)
                {
                    error += String.Format("\n{0}", response.StatusCode);

                    if (response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.BadRequest)
                        error += String.Format(" - {0}", Classes.Requests.ReadBody(response));
                }

                throw new APIComunicationException(error);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Erro ao obter a lista de produtos do cliente");
                throw new APIComunicationException("Não foi obter a lista produtos da licença, tente novamente mais tarde.");
            }
        }

        /// <summary>
        /// Asks every 3 seconds with no attempt limit; it ends only when the service reports not
        /// running or a request throws.
        /// </summary>
        private async Task WaitClientProcessFinish(string crm) {
            while (await ClientProcessRunning(crm))
            {
                await Task.Delay(3000);
            }
        }

        public async Task<List<ProdutoDownloadDto>> GetForDownload(string crm, LinhaProduto selected)
        {
            try
            {
                // Serializes to {"crm": ..., "aplicativoIds": [...]} from the anonymous type's
                // member names; a line with no products sends an empty array.
                var p = new { crm, aplicativoIds = selected.Members.Select(s => s.IdAplicativoUPDC) };
                var serialized = JsonConvert.SerializeObject(p);

                String json = await Classes.Requests.PostAsync(Utils.GetMSInstallerUrl() + "/api/installer/client/products/download", serialized);
                return JsonConvert.DeserializeObject<List<ProdutoDownloadDto>>(json);
            }
            catch (WebException webEx)
            {
                String error = "Erro ao consultar produtos para download.";
                logger.Error(webEx, error);

                var response = (HttpWebResponse)webEx.Response;

                if (response != null)
                {
                    error += String.Format("\n{0}", response.StatusCode);

                    if (response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.BadRequest)
                        error += String.Format(" - {0}", Classes.Requests.ReadBody(response));
                }

                throw new APIComunicationException(error);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Erro ao consultar produtos para download.");
                throw new APIComunicationException("Não foi obter a lista produtos da licença, tente novamente mais tarde.");
            }
        }
        
        /// <summary>
        /// Reads the 'running' flag from the process-status endpoint and logs it on each poll.
        /// </summary>
        private async Task<Boolean> ClientProcessRunning(string crm)
        {
            Dictionary<String, String> parameters = new Dictionary<String, String>();
            parameters.Add("crm", crm);

            String json = await Classes.Requests.GetAsync(Utils.GetMSInstallerUrl() + "/api/installer/client/process-status", parameters);
            var response = JsonConvert.DeserializeObject<ClientProcessStatusDto>(json);

            logger.Info($"Processamento cliente {response.running}");

            return response.running;
        }
    }
}
