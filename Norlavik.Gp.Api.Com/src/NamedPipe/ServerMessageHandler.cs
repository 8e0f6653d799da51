/*
 * Tracks the latest server reply for one pipe client, where a null CurrentResponse means a reply
 * is still awaited. Write clears it and sends, and the ServerMessage handler deserializes each
 * non-blank message into it and signals the wait handle. Callers either poll
 * IsWaitingServerResponse, as IterarOperacaoTef does, or block in WriteAndWaitResult.
 */
using Norlavik.Gp.Api.Com.Model;
using System;
using System.Threading;

namespace Norlavik.Gp.Api.Com.NamedPipe
{
    internal class ServerMessageHandler
    {
        private readonly INamedPipeClient client;
        private readonly IResponseSerializer responseSerializer;

        private EventWaitHandle waitHandle;

        public ServerMessageHandler(INamedPipeClient client, IResponseSerializer responseSerializer)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            if (responseSerializer == null)
            {
                throw new ArgumentNullException(nameof(responseSerializer));
            }

            this.client = client;
            this.responseSerializer = responseSerializer;

            this.waitHandle = new AutoResetEvent(false);
            this.client.ServerMessage += OnReceivedServerMessage;
        }

        /// <summary>
        /// Also true right after CleanCurrentResponse, even when no request is outstanding.
        /// </summary>
        public bool IsWaitingServerResponse
        {
            get { return this.CurrentResponse == null; }
        }

        public IIteracaoTef CurrentResponse
        {
            get;
            private set;
        }

        private void OnReceivedServerMessage(object sender, ServerMessageEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.Message))
            {
                return;
            }
            
            this.CurrentResponse = this.responseSerializer.Deserialize(e.Message); 
            this.waitHandle.Set();
        }

        internal IIteracaoTef WriteAndWaitResult(string message)
        {
            // Reset first so that a signal left by an earlier reply cannot release the wait before
            // this message's own reply arrives.
            this.waitHandle.Reset();
            this.Write(message);

            // No timeout: blank messages do not signal, so this blocks until a non-blank reply is
            // received.
            this.waitHandle.WaitOne();

            IIteracaoTef result = this.CurrentResponse.Clone();

            this.CurrentResponse = null;

            return result;
        }

        internal void Write(string message)
        {
            this.CurrentResponse = null;
            this.client.PushMessage(message);
        }

        public void CleanCurrentResponse()
        {
            this.CurrentResponse = null;
        }
    }
}
