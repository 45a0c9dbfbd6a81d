/*
 * Turns a JSON reply into a UsuarioPassaporte with its list of subscribers. get first tries a
 * dynamic-object reading, and if that throws for any reason it reads the same text again with
 * JObject. Both readings keep only subscribers whose idExterno is present, not null and not
 * 900000.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Installer.Model
{
    public partial class UsuarioPassaporte
    {
        public int idUsuario { get; set; }
        public Guid chaveUsuario { get; set; }
        public string nomeUsuario { get; set; }
        public string avatar { get; set; }
        public string emailUsuario { get; set; }

        /// <summary>
        /// When built by get, this holds only the subscribers that passed the idExterno filter,
        /// never null.
        /// </summary>
        public List<Assinante> assinantes { get; set; }

        private static UsuarioPassaporte DeserializarUsuarioComDynamicObject(string json)
        {
            dynamic obj = JsonConvert.DeserializeObject(json);
            var u = new UsuarioPassaporte
            {
                idUsuario = obj.idUsuario,
                chaveUsuario = obj.chaveUsuario,
                nomeUsuario = obj.nomeUsuario,
                avatar = obj.avatar,
                emailUsuario = obj.emailUsuario
            };
            u.assinantes = new List<Assinante>();
            // If the reply has no assinantes field, obj.assinantes is null and this loop throws,
            // which sends get to the JObject reading.
            foreach (dynamic assinante in obj.assinantes)
            {
                if (assinante.idExterno != null && assinante.idExterno != "900000")
                {
                    Assinante a = new Assinante();
                    a.id = assinante.id;
                    a.nome = assinante.nome;
                    a.idExterno = assinante.idExterno;
                    a.identificacao = assinante.identificacao;
                    a.administradorPassaporte = assinante.administradorPassaporte;
                    a.inadimplenteCrm = assinante.inadimplenteCrm;
                    u.assinantes.Add(a);
                }
            }
            return u;
        }

        private static UsuarioPassaporte DeserializarUsuarioComJObject(string json)
        {
            // Reads each field by name and converts it as it can, so a reply the dynamic parser
            // refuses still gives the user; the subscriber rule is the same.
            JObject obj = JObject.Parse(json);
            var u = new UsuarioPassaporte
            {
                idUsuario = obj.Value<int?>("idUsuario") ?? 0,
                chaveUsuario = Guid.TryParse((string)obj["chaveUsuario"], out Guid chave) ? chave : Guid.Empty,
                nomeUsuario = (string)obj["nomeUsuario"],
                avatar = obj["avatar"]?.ToString(),
                emailUsuario = (string)obj["emailUsuario"]
            };
            u.assinantes = new List<Assinante>();
            // A missing or non-array assinantes gives an empty list, and entries that are not
            // objects are skipped.
            foreach (JObject assinante in (obj["assinantes"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var idExterno = assinante["idExterno"];
                // A numeric 900000 also matches, because its ToString is "900000".
                if (idExterno == null || idExterno.Type == JTokenType.Null || idExterno.ToString() == "900000")
                    continue;

                u.assinantes.Add(new Assinante
                {
                    id = assinante.Value<int?>("id") ?? 0,
                    nome = (string)assinante["nome"],
                    idExterno = idExterno.Value<int>(),
                    identificacao = (string)assinante["identificacao"],
                    administradorPassaporte = assinante.Value<bool?>("administradorPassaporte") ?? false,
                    inadimplenteCrm = assinante.Value<bool?>("inadimplenteCrm") ?? false
                });
            }
            return u;
        }

        public static UsuarioPassaporte get(string json)
        {
            try
            {
                // Catching every exception means text that is not valid JSON fails again in
                // JObject.Parse and that second exception is thrown to the caller.
                return DeserializarUsuarioComDynamicObject(json);
            }
            catch
            {
                return DeserializarUsuarioComJObject(json);
            }
        }
    }
}
