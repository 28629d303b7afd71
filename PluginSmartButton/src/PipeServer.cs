/*
 * Hosts a named pipe for one client at a time, reads newline-separated text commands and turns
 * valid COLOR commands into a ColorSet event carrying a WPF Color. The constructor builds the pipe
 * and starts a background loop. That loop accepts a client, raises Connected, reads lines until
 * the client leaves, then disconnects, raises Disconnected and waits for the next client.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Media;

namespace PluginSmartButton
{
    public class PipeServer
    {
        /// <summary>
        /// One pipe instance is reused for every client.
        /// </summary>
        private readonly NamedPipeServerStream _serverStream;
        private readonly StreamReader _streamReader;
        private readonly StreamWriter _streamWriter;

        public event EventHandler<Color> ColorSet;
        public event EventHandler Connected;
        public event EventHandler Disconnected;

        public PipeServer()
        {
            var security = new PipeSecurity();
            var sidEveryone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            var sidAdministrators = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            var sidOperators = new SecurityIdentifier(WellKnownSidType.BuiltinSystemOperatorsSid, null);
            var currentUser = WindowsIdentity.GetCurrent().Name;

            // Everyone gets read/write access, so a client under any account can connect;
            // administrators, system operators and the account running this process get full
            // control.
            security.AddAccessRule(new PipeAccessRule(sidEveryone, PipeAccessRights.ReadWrite, AccessControlType.Allow));
            security.AddAccessRule(new PipeAccessRule(sidAdministrators, PipeAccessRights.FullControl, AccessControlType.Allow));
            security.AddAccessRule(new PipeAccessRule(currentUser, PipeAccessRights.FullControl, AccessControlType.Allow));
            security.AddAccessRule(new PipeAccessRule(sidOperators, PipeAccessRights.FullControl, AccessControlType.Allow));

            // Only one server instance may exist under this name at a time.
            _serverStream = NamedPipeServerStreamConstructors.New("SmartToLuxaforPipe", PipeDirection.InOut, 1,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0,  
                security, System.IO.HandleInheritability.None,0);

            _streamReader = new StreamReader(_serverStream);
            _streamWriter = new StreamWriter(_serverStream);

            Debug.Write("Starting connections");
            // The loop is never awaited, so the constructor returns at once, and every event is
            // raised on a thread-pool thread rather than the caller's thread.
            Task.Run(async() => { await RunServer(); });
        }

        private async Task RunServer()
        {
            while (true)
            {
                // Accept connection from client.
                Debug.WriteLine("Waiting for connection");
                await _serverStream.WaitForConnectionAsync();
                Debug.WriteLine("Client connected");
                Connected?.Invoke(this, EventArgs.Empty);

                // Returns only once the client is gone; Disconnect then frees the single instance
                // so the next wait can accept a new client.
                await ReceiveData();

                _serverStream.Disconnect();
                Disconnected?.Invoke(this, EventArgs.Empty);
            }
        }

        private async Task ReceiveData()
        {
            while (true)
            {
                Debug.WriteLine("Waiting for data");
                // ReadLineAsync yields null at end of stream; null lines are skipped, and the
                // IsConnected check below ends the loop.
                var data = await _streamReader.ReadLineAsync();
                Debug.WriteLine("Received data");

                if (data != null)
                    await ProcessData(data);

                if (!_serverStream.IsConnected)
                    break;
            }

        }

        private Task ProcessData(string command)
        {
            // The command word is the leading run of letters, digits, underscores or hyphens; any
            // word other than COLOR is ignored.
            switch (Regex.Match(command, @"^([\w\-]+)").Value)
            {
                case "COLOR":
                    var match = Regex.Match(command, @"^COLOR ([0-9]+) ([0-9]+) ([0-9]+)");
                    var groups = match.Groups;
                    // COLOR 255 128 0 raises ColorSet with Color.FromRgb(255, 128, 0), while COLOR
                    // 300 0 0 matches the pattern but fails byte.TryParse, so nothing is raised.
                    if (match.Success
                        && byte.TryParse(groups[1].Value, out var red)
                        && byte.TryParse(groups[2].Value, out var green)
                        && byte.TryParse(groups[3].Value, out var blue))
                    {
                        ColorSet?.Invoke(this, Color.FromRgb(red, green, blue));
                    }
                    break;
            }

            return Task.CompletedTask;
        }
    }
}
