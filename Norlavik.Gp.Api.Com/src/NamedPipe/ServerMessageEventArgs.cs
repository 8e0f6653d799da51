/*
 * Event data carrying one text message received from the pipe server.
 */
using System;

namespace Norlavik.Gp.Api.Com.NamedPipe
{
    public class ServerMessageEventArgs : EventArgs
    {
        public ServerMessageEventArgs(String message)
        {
            this.Message = message;
        }

        public String Message { get; private set; }
    }
}
