/*
 * Turns the library's per-connection callbacks into INamedPipeClient events. Server messages are
 * raised again as ServerMessageEventArgs with the wrapper as sender, while errors and disconnects
 * are passed on unchanged; the other methods call straight through to the wrapped NamedPipeClient.
 */
using System;
using NamedPipeWrapper;

namespace Norlavik.Gp.Api.Com.NamedPipe
{
    /// <summary>
    /// Adapts NamedPipeClient&lt;string&gt; to INamedPipeClient, so ClienteNorlavik can be given
    /// another implementation through its internal constructor.
    /// </summary>
    public class NamedPipeClientWrapper : INamedPipeClient
    {
        private NamedPipeClient<string> pipeClient;

        public event EventHandler<ServerMessageEventArgs> ServerMessage;
        public event ConnectionEventHandler<string, string> Disconnected;
        public event PipeExceptionEventHandler Error;

        public NamedPipeClientWrapper(string serverName)
        {
            this.pipeClient = new NamedPipeClient<string>(serverName);
            // Subscribing here forwards everything the library raises once started; if nobody has
            // subscribed to the wrapper's own events yet, the null-conditional invoke drops the
            // notification.
            this.pipeClient.ServerMessage += this.OnServerMessage;
            this.pipeClient.Error += this.OnServerError;
            this.pipeClient.Disconnected += this.OnDisconnect;
        }

        private void OnServerMessage(NamedPipeConnection<string, string> connection, string message)
        {
            // Only the message text is passed on, not the connection object; ServerMessageHandler
            // listens to this event.
            ServerMessage?.Invoke(this, new ServerMessageEventArgs(message));
        }

        private void OnServerError(Exception exception)
        {
            Error?.Invoke(exception);
        }

        private void OnDisconnect(NamedPipeConnection<string, string> connection)
        {
            Disconnected?.Invoke(connection);
        }

        public void Start()
        {
            this.pipeClient.Start(false);
        }

        public void Stop()
        {
            this.pipeClient.Stop();
        }

        public void PushMessage(string message)
        {
            this.pipeClient.PushMessage(message);
        }


        public void WaitForConnection(int milliSecondsTimeOut)
        {
            this.pipeClient.WaitForConnection(milliSecondsTimeOut);
        }
    }
}
