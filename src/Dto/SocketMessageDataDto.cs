/*
 * Plain holder of two strings, status and message, with no logic.
 */
namespace Installer.Dto
{
    public class SocketMessageDataDto
    {
        public string status { get; set; }
        public string message { get; set; }
    }
}
