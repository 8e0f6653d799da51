/*
 * Tracks whether the named pipe server is reachable and starts it when it is not. StartHandling
 * must receive the client before any check, because the event handlers it attaches are the only
 * code that sets the connected and error flags. Each check first reports and clears a pending
 * error. If the server process is not running, the check starts the executable; otherwise it waits
 * for the pipe with a fixed number of timed retries.
 */
using Norlavik.Gp.Api.Com.Logging;
using Norlavik.Gp.Api.Com.Model;
using NamedPipeWrapper;
using System;
using System.Diagnostics;
using System.IO;

namespace Norlavik.Gp.Api.Com.NamedPipe
{
    internal class ServerConnectionHandler
    {
        private static readonly String PATH_GP_32BITS = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\NORLAVIK\NorlavikGpPlus\NorlavikGpPlus.exe";
        /// <summary>
        /// This path, under the X86 program folder, is the one chosen on a 64-bit OS.
        /// </summary>
        private static readonly String PATH_GP_64BITS = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\NORLAVIK\NorlavikGpPlus\NorlavikGpPlus.exe";

        private const int SERVER_CONNECTION_RETRIES = 3;
        private const int WAIT_SERVER_CONNECTION_TIMEOUT = 5000;

        /// <summary>
        /// Becomes true only when a server message arrives and false on disconnect, so a bare pipe
        /// connection does not count as connected.
        /// </summary>
        private bool connectedWithServer;
        private bool connectionError;
        private INamedPipeClient client;

        internal void StartHandling(INamedPipeClient client)
        {
            if (client == null)
                throw new ArgumentNullException("client");

            this.client = client;
            this.client.Error += OnConnectionError;
            this.client.Disconnected += OnPipeServerDisconnected;
            this.client.ServerMessage += OnReceiveServerMessage;
        }

        /// <summary>
        /// Stopping the client after logging means the next check reports this error once and the
        /// check after that retries.
        /// </summary>
        private void OnConnectionError(Exception exception)
        {
            Logger.Instance.Error(exception);
            this.connectionError = true;
            this.client.Stop();
        }

        private void OnPipeServerDisconnected(NamedPipeWrapper.NamedPipeConnection<string, string> connection)
        {
            connectedWithServer = false;
        }

        private void OnReceiveServerMessage(object sender, ServerMessageEventArgs e)
        {
            connectedWithServer = true;
        }

        internal ResponseCode CaseIsDisconnectedTryConnectWithNamedPipeServer()
        {
            // The flag is cleared before returning, so only one call sees the error and the
            // following call goes through the normal checks.
            if (connectionError) {
                connectionError = false;
                return ResponseCode.NamedPipeConnectionError;
            }

            var process = new ProcessWrapper();
            if (!process.NorlavikGPIsWorking()) {
                // Starting the process does not wait for its pipe; the caller gets an initializing
                // code and must call again later, or a connection error when it could not start.
                return StartNorlavikGpPlus(Environment.Is64BitOperatingSystem ? PATH_GP_64BITS : PATH_GP_32BITS)
                    ? ResponseCode.NorlavikGpPlusInitializing
                    : ResponseCode.NamedPipeConnectionError;
            }
            
            if (!this.connectedWithServer)
                return this.TryConnectWithNamedPipeServer();

            return ResponseCode.Success;
        }

        /// <summary>
        /// Returns true as soon as the process is launched, without waiting for it; if launching
        /// throws, for example because the file is missing, it logs and returns false.
        /// </summary>
        private static bool StartNorlavikGpPlus(String pathNorlavikGpExe)
        {
            try {
                var norlavikGpPlus = new ProcessStartInfo {
                    UseShellExecute = true,
                    FileName = pathNorlavikGpExe,
                    WorkingDirectory = Path.GetDirectoryName(pathNorlavikGpExe)
                };
                Process.Start(norlavikGpPlus);
                return true;
            }
            catch (Exception ex) {
                Logger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Each failed wait recurses with the count plus one. With 3 retries of 5000 ms each, a
        /// server that never sends a message costs about 15 seconds before the initializing code is
        /// returned.
        /// </summary>
        private ResponseCode TryConnectWithNamedPipeServer(int retries = 0)
        {
            if (retries >= SERVER_CONNECTION_RETRIES)
                return ResponseCode.NorlavikGpPlusInitializing;

            client.WaitForConnection(WAIT_SERVER_CONNECTION_TIMEOUT);
             
            // The wait itself does not set the flag; only the server-message handler does.
            if (!connectedWithServer)
                return this.TryConnectWithNamedPipeServer(retries + 1);

            return ResponseCode.Success;
        }
    }
}
