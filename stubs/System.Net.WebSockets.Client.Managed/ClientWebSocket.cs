// Stand-in for System.Net.WebSockets.Client.Managed's ClientWebSocket (the package is not served
// by the registry): a WebSocket of its own that hands every call on to the framework's
// ClientWebSocket.
using System.Threading;
using System.Threading.Tasks;

namespace System.Net.WebSockets.Managed
{
    /// <summary>
    /// ConnectAsync is not a WebSocket override, so callers reach it through this type or through
    /// SystemClientWebSocket; the other members read or call the single inner framework socket made
    /// with the object.
    /// </summary>
    public sealed class ClientWebSocket : WebSocket
    {
        private readonly System.Net.WebSockets.ClientWebSocket inner = new System.Net.WebSockets.ClientWebSocket();

        public override WebSocketCloseStatus? CloseStatus => inner.CloseStatus;
        public override string CloseStatusDescription => inner.CloseStatusDescription;
        public override WebSocketState State => inner.State;
        public override string SubProtocol => inner.SubProtocol;

        public Task ConnectAsync(Uri uri, CancellationToken cancellationToken)
        {
            return inner.ConnectAsync(uri, cancellationToken);
        }

        public override void Abort() => inner.Abort();

        public override Task CloseAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken)
            => inner.CloseAsync(closeStatus, statusDescription, cancellationToken);

        public override Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken)
            => inner.CloseOutputAsync(closeStatus, statusDescription, cancellationToken);

        public override Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken)
            => inner.ReceiveAsync(buffer, cancellationToken);

        public override Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken)
            => inner.SendAsync(buffer, messageType, endOfMessage, cancellationToken);

        public override void Dispose() => inner.Dispose();
    }
}
