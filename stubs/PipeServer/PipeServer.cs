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
            while (true)
            {
                // Several instances, as the service opens a new connection before the display
                // app has seen the old one close.
                var server = new NamedPipeServerStream("IxlaTiaPipe", PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
                Console.WriteLine("listening on IxlaTiaPipe");
                server.WaitForConnection();
                Console.WriteLine("service connected");
                new Thread(() => Print(server)).Start();
            }
        }

        private static void Print(NamedPipeServerStream server)
        {
            var buffer = new byte[4096];
            using (server)
            {
                int read;
                while ((read = server.Read(buffer, 0, buffer.Length)) > 0)
                {
                    Console.WriteLine(Encoding.UTF8.GetString(buffer, 0, read));
                }
            }
            Console.WriteLine("service disconnected");
        }
    }
}
