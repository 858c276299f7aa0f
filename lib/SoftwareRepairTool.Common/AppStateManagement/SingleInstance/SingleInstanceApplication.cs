/*
 * Lets one process run the application and hands later launches' arguments to it. Run locks the
 * first byte of a lock file named after the app id. A process that cannot take that lock calls
 * onAlreadyRunning and returns. The process that takes it opens an inbound named pipe with the
 * same id, reads arguments on a pool thread and runs the app on the calling thread.
 * SendNewReceivedArguments writes one argument per line to that pipe. ReceiveArguments collects
 * the lines and raises NewAppArgumentsReceived with them.
 */
namespace SoftwareRepairTool.AppStateManagement.SingleInstance
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Pipes;
    using System.Threading;
    using System.Threading.Tasks;

    public sealed class SingleInstanceApplication
    {
        public static readonly SingleInstanceApplication Current = new SingleInstanceApplication();

        private string pipeName;

        public event EventHandler<string[]> NewAppArgumentsReceived;

        /// <summary>
        /// A lock file marks the running instance: Mono's named mutexes are per process.
        /// </summary>
        public void Run(string appId, Action run, Action onAlreadyRunning, CancellationToken cancellationToken)
        {
            // Set before the lock attempt, so an onAlreadyRunning callback can already send
            // arguments to this pipe name.
            pipeName = appId;
            using (var lockFile = new FileStream(Path.Combine(Path.GetTempPath(), appId + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                try
                {
                    // Throws IOException while another process holds this byte; the lock lasts
                    // until lockFile is disposed at the end of Run.
                    lockFile.Lock(0, 1);
                }
                catch (IOException)
                {
                    onAlreadyRunning();
                    return;
                }

                using (var server = new NamedPipeServerStream(appId, PipeDirection.In))
                {
                    // The loop ends when the token is cancelled or the pipe is disposed.
                    Task.Run(() => ReceiveArguments(server, cancellationToken));
                    // run blocks here for the app's lifetime, so the lock and the pipe stay held
                    // until it returns.
                    run();
                }
            }
        }

        public void SendNewReceivedArguments(string[] arguments)
        {
            using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
            {
                client.Connect();
                var writer = new StreamWriter(client);
                foreach (var argument in arguments)
                {
                    writer.WriteLine(argument);
                }

                // Flushed by hand because the writer is not disposed; disposing the client then
                // closes the pipe, which ends the server's ReadLine loop with null.
                writer.Flush();
            }
        }

        private void ReceiveArguments(NamedPipeServerStream server, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // Each pass serves one client; the Disconnect below readies the same server for
                // the next connection.
                server.WaitForConnection();
                var reader = new StreamReader(server);
                var arguments = new List<string>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    arguments.Add(line);
                }

                server.Disconnect();
                // Copied to a local so that an unsubscribe between the null check and the call
                // cannot leave a null handler; it runs on the receiving pool thread.
                var handler = NewAppArgumentsReceived;
                if (handler != null)
                {
                    handler(this, arguments.ToArray());
                }
            }
        }
    }
}
