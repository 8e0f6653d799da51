/*
 * Authenticates this client with the pipe server and remembers the identity from the last accepted
 * login, so it can log in again on its own later. Each attempt first asks the connection handler
 * to make the server reachable. It then sends a serializer-built authentication message through
 * the message handler and waits for the reply. Disconnect and error events from the client clear
 * the authenticated flag, so the next connectivity check sends the stored identity again.
 */
using Norlavik.Gp.Api.Com.Model;
using NamedPipeWrapper;
using System;

namespace Norlavik.Gp.Api.Com.NamedPipe
{
    internal class ServerAuthenticator
    {
        private readonly ServerConnectionHandler serverHandler;
        private readonly ServerMessageHandler messageHandler;
        private readonly RequestSerializer requestSerializer;

        /// <summary>
        /// Set only when the server accepts credentials; cleared by the client's Disconnected and
        /// Error events.
        /// </summary>
        private bool isAuthenticated;
        /// <summary>
        /// Identity from the last accepted login; kept after a disconnect so it can be sent again.
        /// </summary>
        private IntegrationIdentity authenticationData;

        public ServerAuthenticator(INamedPipeClient client,
                                   ServerConnectionHandler serverHandler,
                                   ServerMessageHandler messageHandler,
                                   RequestSerializer requestSerializer)
        {
            if (client == null)
                throw new ArgumentNullException("client");
            if (serverHandler == null)
                throw new ArgumentNullException("serverHandler");
            if (messageHandler == null)
                throw new ArgumentNullException("messageHandler");
            if (requestSerializer == null)
                throw new ArgumentNullException("requestSerializer");
            
            this.serverHandler = serverHandler;
            this.messageHandler = messageHandler;
            this.requestSerializer = requestSerializer;

            // Clearing the flag on disconnect and on error is what lets
            // CheckNamedPipeIsUpAndAuthenticatesIfNecessary log in again once the link is lost.
            client.Disconnected += conn => {
                this.isAuthenticated = false;
            };
            client.Error += ex => {
                this.isAuthenticated = false;
            };
        }

        /// <summary>
        /// Whitespace-only cnpj or authKey also throws ArgumentNullException, and checkoutNumber
        /// must be at least 1.
        /// </summary>
        internal ResponseCode Authenticate(String cnpj, Int32 checkoutNumber, String authKey)
        {
            if (String.IsNullOrWhiteSpace(cnpj))
                throw new ArgumentNullException("cnpj");
            if (checkoutNumber <= 0)
                throw new ArgumentOutOfRangeException("checkoutNumber");
            if (String.IsNullOrWhiteSpace(authKey))
                throw new ArgumentNullException("authKey");

            // Any non-success code from the connection step, such as an initializing or pipe error
            // code, is returned unchanged and nothing is sent.
            var responseCode = this.serverHandler.CaseIsDisconnectedTryConnectWithNamedPipeServer();
            if (responseCode != ResponseCode.Success)
                return responseCode;

            var message = requestSerializer.CreateAuthenticationMessage(cnpj, checkoutNumber, authKey);

            var response = this.messageHandler.WriteAndWaitResult(message);
            // A null reply or a reply of another type counts as a rejected login, not as a
            // connection failure.
            if (!(response is AuthenticationResponse))
                return ResponseCode.NotAuthenticated;

            var authenticationResponse = (AuthenticationResponse)response;

            // A rejected login leaves the flag and any earlier stored identity as they were.
            if (authenticationResponse.IsAuthenticated) {
                this.isAuthenticated = true;
                this.authenticationData = new IntegrationIdentity(cnpj, checkoutNumber, authKey);
            }

            return authenticationResponse.IsAuthenticated
                 ? ResponseCode.Success
                 : ResponseCode.NotAuthenticated;
        }
        
        internal ResponseCode CheckNamedPipeIsUpAndAuthenticatesIfNecessary()
        {
            var responseCode = this.serverHandler.CaseIsDisconnectedTryConnectWithNamedPipeServer();
            if (responseCode != ResponseCode.Success)
                return responseCode;

            // A new login happens only when an earlier one succeeded and the flag has since been
            // cleared; with no stored identity the method reports success without logging in.
            if (IsNotAuthenticatedAndHasAuthenticationData())
                return Authenticate(this.authenticationData);
            
            return ResponseCode.Success;
        }

        private Boolean IsNotAuthenticatedAndHasAuthenticationData()
        {
            return !isAuthenticated && authenticationData != null;
        }

        /// <summary>
        /// Sends a stored identity through the argument-checked overload, which checks the
        /// connection a second time.
        /// </summary>
        internal ResponseCode Authenticate(IntegrationIdentity identity)
        {
            return Authenticate(identity.MerchantCnpj, identity.MerchantCheckout, identity.AuthenticationKey);
        }
    }
}
