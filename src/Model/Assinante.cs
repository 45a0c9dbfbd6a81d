/*
 * Plain data holder for a subscriber record: numeric and external ids, a name, an identification
 * and two boolean account flags.
 */
using System;

namespace Installer.Model
{
    public class Assinante
    {
        public int id { get; set; }
        public String nome { get; set; }
        public int idExterno { get; set; }
        public String identificacao { get; set; }
        public Boolean administradorPassaporte { get; set; }
        public Boolean inadimplenteCrm { get; set; }
    }
}
