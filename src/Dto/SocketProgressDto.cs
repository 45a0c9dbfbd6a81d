/*
 * Holds an integer percent and a fail string, both plain properties.
 */
namespace Installer.Dto
{
    public class SocketProgressDto
    {
        public int percent { get; set; }
        public string fail { get; set; }
    }
}
