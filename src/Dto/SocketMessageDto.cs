/*
 * Plain holder of a channel name and its data as a string.
 */
namespace Installer.Dto
{
    public class SocketMessageDto
    {
        public string channel { get; set; }
        public string data { get; set; }
    }
}
