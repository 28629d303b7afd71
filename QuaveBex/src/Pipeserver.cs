/*
 * Runs on the background thread started by LuxSingleInstance.ListenToPipe, which sets pipeName and
 * dispatcher before starting it. One inbound message-mode pipe instance is created, then it loops
 * forever: wait for a client, read each message in chunks, and for every non-empty message show
 * and activate the main window on the UI dispatcher thread. Any exception ends the loop.
 */
using System.IO.Pipes;
using System.Text;
using System.Windows.Threading;

namespace QuaveBex;

/*
 * Has got a continously running named pipe thread which listens to commands
 */

public class Pipeserver
{
    private static readonly int BufferSize = 256;

    public static string pipeName;
    public static Dispatcher dispatcher;
    private static NamedPipeServerStream pipeServer;

    public static void createPipeServer()
    {
        // The decoder keeps incomplete multibyte sequences across reads; Reset after each message
        // clears them.
        var decoder = Encoding.Default.GetDecoder();
        var bytes = new byte[BufferSize];
        var chars = new char[BufferSize];
        var numBytes = 0;
        var sb = new StringBuilder();
        try
        {
            pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Message,
                PipeOptions.Asynchronous);
            while (true)
            {
                pipeServer.WaitForConnection();
                do
                {
                    sb.Length = 0;
                    do
                    {
                        // Messages over 256 bytes arrive over several reads until
                        // IsMessageComplete; Read returns 0 once the client closes, ending the
                        // outer loop so Disconnect frees the instance.
                        numBytes = pipeServer.Read(bytes, 0, BufferSize);
                        if (numBytes > 0)
                        {
                            var numChars = decoder.GetCharCount(bytes, 0, numBytes);
                            decoder.GetChars(bytes, 0, numBytes, chars, 0);
                            sb.Append(chars, 0, numChars);
                        }
                    } while (numBytes > 0 && !pipeServer.IsMessageComplete);

                    decoder.Reset();
                    if (numBytes > 0)
                    {
                        dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(() =>
                        {
                            App.mainForm.Show();
                            App.mainForm.Activate();
                        }));
                    }
                } while (numBytes != 0);

                pipeServer.Disconnect();
            }
        }
        catch
        {
        }
    }
}
