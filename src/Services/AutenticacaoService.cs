using Installer.Classes;
using Installer.Dto;
using Installer.Exceptions;
using Installer.Model;
using Installer.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Installer.Services
{
    internal class AutenticacaoService
    {
        private static readonly ILogger logger = LoggerService.GetLogger<AutenticacaoService>();

        /// <summary>
        /// Asks the installer service for the customer. In the cloud environment the document is
        /// not sent, so it is neither required nor checked.
        /// </summary>
        public Cliente Validate(String crm, String documento, Boolean isCloud)
        {
            var parameters = new Dictionary<String, String>() { { "crm", crm } };
            if (!isCloud)
                parameters.Add("documento", documento);

            try
            {
                var json = Requests.Get(Utils.GetMSInstallerUrl() + "/api/installer/client", parameters);
                return Cliente.Create(JsonConvert.DeserializeObject<ClienteDto>(json));
            }
            catch (WebException webEx) when (webEx.Response is HttpWebResponse response
                && (response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.BadRequest))
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                    throw new ClientNotFoundException(crm);

                throw new ClientInvalidException(Requests.ReadBody(response));
            }
        }

        /// <summary>
        /// Opens the Passaporte window. Given a crm, only that customer's subscriber is taken.
        /// Returns null when the window is closed.
        /// </summary>
        public Cliente LoginWithEmail(String crm)
        {
            var modal = new ModalLoginPassaporte(this, crm);
            var result = modal.ShowDialog();

            if (modal.Erro != null)
                throw modal.Erro;

            return result == true ? modal.Cliente : null;
        }

        /// <summary>
        /// Signs in at Passaporte and returns its user; a wrong e-mail or password throws
        /// APIComunicationException with the message to show.
        /// </summary>
        public UsuarioPassaporte LoginPassaporte(String email, String senha, out String token)
        {
            try
            {
                var body = JsonConvert.SerializeObject(new { email, senha });
                var json = Requests.PostAsync(Utils.GetPassaporteUrl() + "/api/login", body).GetAwaiter().GetResult();
                var resposta = JObject.Parse(json);

                token = resposta["token"]?.ToString();
                return UsuarioPassaporte.get(resposta["usuario"].ToString());
            }
            catch (WebException webEx) when ((webEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
            {
                logger.Error(webEx, "Login no Passaporte recusado");
                throw new APIComunicationException("E-mail ou senha inválidos.");
            }
        }

        /// <summary>
        /// The customers the Passaporte user may install, each carrying the Passaporte token.
        /// Given a crm, only that customer is kept.
        /// </summary>
        public List<Cliente> ClientesDoUsuario(UsuarioPassaporte usuario, String token, String crm)
        {
            var clientes = usuario.assinantes
                .Where(a => String.IsNullOrEmpty(crm) || a.idExterno.ToString().TrimStart('0') == crm.TrimStart('0'))
                .Select(a =>
                {
                    var cliente = new Cliente()
                    {
                        CodigoCRM = a.idExterno.ToString(),
                        Nome = a.nome,
                        Cnpj = a.identificacao,
                        Inadimplente = a.inadimplenteCrm
                    };
                    cliente.UpdatePassaportToken(token);
                    return cliente;
                })
                .ToList();

            if (clientes.Count == 0)
                throw new SubscribersNotFoundException();

            return clientes;
        }
    }
}
