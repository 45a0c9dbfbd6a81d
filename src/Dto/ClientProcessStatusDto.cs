/*
 * Plain holder of one boolean, running, which defaults to false.
 */
namespace Installer.Dto
{
    public class ClientProcessStatusDto
    {
        public bool running { get; set; }
    }
}
