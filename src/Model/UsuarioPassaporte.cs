using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace Installer.Model
{
    public partial class UsuarioPassaporte
    {
        public int idUsuario { get; set; }
        public Guid chaveUsuario { get; set; }
        public string nomeUsuario { get; set; }
        public string avatar { get; set; }
        public string emailUsuario { get; set; }

        public List<Assinante> assinantes { get; set; }

        private static UsuarioPassaporte DeserializarUsuarioComDynamicObject(string json)
        {
            // The parsed reply is dynamic, so each member assignment below converts at run time; a
            // missing or mistyped field throws here and get falls back to the JObject parser.
            dynamic obj = JsonConvert.DeserializeObject(json);
            var u = new UsuarioPassaporte
            {
                idUsuario = obj.idUsuario,
                chaveUsuario = obj.chaveUsuario,
                nomeUsuario = obj.nomeUsuario,
                avatar = obj.avatar,
                emailUsuario = obj.emailUsuario
            };
            // The list is created even when nothing passes the filter, so callers get an empty
            // list rather than null.
            u.assinantes = new List<Assinante>();
            foreach (dynamic assinante in obj.assinantes)
            {
                // Accounts with no external id or with the reserved placeholder "900000" are left
                // out of the list.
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

        public static UsuarioPassaporte get(string json)
        {
            try
            {
                return DeserializarUsuarioComDynamicObject(json);
            }
            catch
            {
                return DeserializarUsuarioComJObject(json);
            }
        }
    }
}
