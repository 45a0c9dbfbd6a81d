// Stand-in for System.Net.WebSockets.Client.Managed's SystemClientWebSocket (the package is not
// served by the registry): connects either the framework's ClientWebSocket or the managed one.
using System.Threading;
using System.Threading.Tasks;

namespace System.Net.WebSockets
{
    public static class SystemClientWebSocket
    {
        public static Task ConnectAsync(WebSocket clientWebSocket, Uri uri, CancellationToken cancellationToken)
        {
            if (clientWebSocket is ClientWebSocket framework)
                return framework.ConnectAsync(uri, cancellationToken);

            if (clientWebSocket is Managed.ClientWebSocket managed)
                return managed.ConnectAsync(uri, cancellationToken);

            throw new ArgumentException("WebSocket não suportado: " + clientWebSocket.GetType().FullName, nameof(clientWebSocket));
        }
    }
}
