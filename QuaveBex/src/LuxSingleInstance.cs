using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace QuaveBex;

/*
 * This class decides whether to launch the program or to restore the last running instance
 * It takes care of the communication process between the instances
 * Has got a named pipe listener to listen to commands and a send method to transmit data
 */

internal class LuxSingleInstance
{
    private static string PipeName = "{09291865-DA04-4769-BE7F-2D61D72D8E14}";

    //Method in the main instance wich creates a pipe listener
    public static void ListenToPipe(MainWindow mainForm)
    {
        Pipeserver.pipeName = PipeName;
        //For communication between threads
        Pipeserver.dispatcher = mainForm.Dispatcher;
        // The read loop blocks, so it runs on its own thread; background lets the process exit
        // without it.
        var pipeThread = new Thread(Pipeserver.createPipeServer);
        pipeThread.SetApartmentState(ApartmentState.STA);
        pipeThread.IsBackground = true;
        pipeThread.Start();
    }

    //Method in the second instance to connect to the pipe server and send a command
    public static void SendToPipe()
    {
        // Both instances must use the same pipe name for the "show" request to arrive.
        using var pipeClient = new NamedPipeClientStream(".", PipeName, PipeDirection.Out, PipeOptions.Asynchronous);
        try
        {
            // If no running instance answers within 2 seconds, the error is swallowed and nothing
            // is sent.
            pipeClient.Connect(2000); //2000ms Timeout to wait
            using var sw = new StreamWriter(pipeClient);
            sw.WriteLine("show");
        }
        catch
        {
        }
    }
}
