/*
 * Exception that carries a ResponseCode; it sets no message of its own, so the code is its only
 * detail.
 */
using System;
using Norlavik.Gp.Api.Com.Model;

namespace Norlavik.Gp.Api.Com.NamedPipe
{
    internal class ServerConnectionException : Exception
    {
        public ServerConnectionException(ResponseCode code)
            : base()
        {
            this.ResponseCode = code;
        }

        internal ResponseCode ResponseCode { get; private set; }
    }
}
