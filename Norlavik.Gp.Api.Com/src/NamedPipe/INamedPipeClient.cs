/*
 * Abstracts the string named-pipe client. It covers starting and stopping, sending with
 * PushMessage, waiting a bounded time for the connection, and events for messages, disconnection
 * and errors.
 */
using System;
using NamedPipeWrapper;

namespace Norlavik.Gp.Api.Com.NamedPipe
{
    public interface INamedPipeClient
    {
        event EventHandler<ServerMessageEventArgs> ServerMessage;
        event ConnectionEventHandler<string, string> Disconnected;
        event PipeExceptionEventHandler Error;

        void Start();
        void Stop();
        void PushMessage(string message);
        void WaitForConnection(int milliSecondsTimeOut);
    }
}
