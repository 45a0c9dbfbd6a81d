using Installer.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Classes
{
    /// <summary>
    /// Icon and description for each STATUS or STATUS_DB name, read through dynamic by the
    /// installation view.
    /// </summary>
    public class Status
    {
        public static readonly Dictionary<String, object> Produto = Tabela(
            "Aguardando", "Baixando", "Instalando", "Instalado", "Falha na instalação");

        public static readonly Dictionary<String, object> Restauracao = Tabela(
            "Aguardando restauração", "Baixando backup", "Restaurando backup", "Backup restaurado", "Falha na restauração");

        public static readonly Dictionary<String, object> InstalacaoPostgresql = Tabela(
            "Aguardando configuração", "Baixando PostgreSQL", "Instalando PostgreSQL", "Banco de dados configurado", "Falha na configuração do banco de dados");

        // The descriptions follow the order of STATUS, which STATUS_DB shares.
        private static Dictionary<String, object> Tabela(params String[] descricoes)
        {
            return Enum.GetNames(typeof(STATUS)).Select((nome, i) => new
            {
                nome,
                status = (object)new
                {
                    icon = $"/Installer;component/Assets/img/status/{nome.ToLowerInvariant()}.png",
                    descricao = descricoes[i]
                }
            }).ToDictionary(s => s.nome, s => s.status);
        }
    }
}
