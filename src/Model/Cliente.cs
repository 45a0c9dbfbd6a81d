/*
 * Holds a client loaded from the CRM DTO, plus a login token supplied later; login state depends
 * only on whether that token is set.
 */
using System;
using Installer.Dto;

namespace Installer.Model
{
    class Cliente
    {
        public String IdCrm { get; set; }
        public String CodigoCRM { get; set; }
        public String Nome { get; set; }
        public String Cnpj { get; set; }
        public Boolean Inadimplente { get; set; }
        public String PassaporteToken { get; set; }
        public Boolean HasBackupPlan { get; set; }

        /// <summary>
        /// Copies the DTO fields and leaves PassaporteToken null, so a new client starts logged
        /// out; HasBackupPlan always starts false.
        /// </summary>
        public static Cliente Create(ClienteDto dto)
        {
            return new Cliente()
            {
                IdCrm = dto.idCrm,
                CodigoCRM = dto.codigoCRM,
                Nome = dto.nome,
                Cnpj = dto.cnpj,
                Inadimplente = dto.inadimplente,
                HasBackupPlan = false
            };
        }

        public Boolean IsLoggedPassaporte()
        {
            // Passing a null or empty token to UpdatePassaportToken makes this false again.
            return !String.IsNullOrEmpty(this.PassaporteToken);
        }

        public void UpdatePassaportToken(String token)
        {
            this.PassaporteToken = token;
        }
    }
}
