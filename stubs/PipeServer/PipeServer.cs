// Stand-in for the display app's end of the named pipe IxlaTiaPipe, which is not on this
// machine: listens, prints each message the service writes, and listens again for the
// service's next connection.
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace PipeServer
{
    public static class Program
    {
        public static void Main()
        {
            Listen(Console.WriteLine);
        }

        /// <summary>
        /// Never returns: hands each message, and each line of what the pipe does, to print.
        /// </summary>
        public static void Listen(Action<string> print)
        {
            while (true)
            {
                // Several instances, as the service opens a new connection before the display
                // app has seen the old one close.
                var server = new NamedPipeServerStream("IxlaTiaPipe", PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
                print("listening on IxlaTiaPipe");
                server.WaitForConnection();
                print("service connected");
                new Thread(() => Print(server, print)) { IsBackground = true }.Start();
            }
        }

        private static void Print(NamedPipeServerStream server, Action<string> print)
        {
            var buffer = new byte[4096];
            using (server)
            {
                int read;
                while ((read = server.Read(buffer, 0, buffer.Length)) > 0)
                {
                    print(Encoding.UTF8.GetString(buffer, 0, read));
                }
            }
            print("service disconnected");
        }
    }
}
