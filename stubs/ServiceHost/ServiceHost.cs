// Stand-in for the Windows Service Control Manager and `sc control`, which Mono lacks.
// Usage: mono ServiceHost.exe PATH/SERVICE.exe ARGS...
// Runs the service exe in its own AppDomain configured by its .exe.config, hooks Mono's
// ServiceBase.Run (as mono-service does) so that each service is started through OnStart, then
// reads control lines from standard input: a number goes to OnCustomCommand, `stop` or the end
// of input stops the services through OnStop, as does ServiceBase.Stop from the service itself.
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

namespace ServiceHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: ServiceHost.exe SERVICE.exe [ARGS...]");
                return 2;
            }
            string exe = Path.GetFullPath(args[0]);
            var setup = new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(exe),
                ConfigurationFile = exe + ".config"
            };
            AppDomain domain = AppDomain.CreateDomain(Path.GetFileNameWithoutExtension(exe), null, setup);
            var controller = (Controller)domain.CreateInstanceFromAndUnwrap(
                typeof(Controller).Assembly.Location, typeof(Controller).FullName);
            controller.Hook();
            string[] serviceArgs = new string[args.Length - 1];
            Array.Copy(args, 1, serviceArgs, 0, serviceArgs.Length);
            return domain.ExecuteAssembly(exe, serviceArgs);
        }
    }

    /// <summary>
    /// Lives in the service's AppDomain and plays the SCM's part for the services it runs.
    /// </summary>
    public class Controller : MarshalByRefObject
    {
        private const BindingFlags Member = BindingFlags.Instance | BindingFlags.NonPublic;

        public void Hook()
        {
            FieldInfo runService = typeof(ServiceBase).GetField("RunService", BindingFlags.Static | BindingFlags.NonPublic)
                ?? throw new MissingFieldException("ServiceBase.RunService is not in this runtime");
            runService.SetValue(null, Delegate.CreateDelegate(runService.FieldType, this, "Run"));
        }

        private void Run(ServiceBase[] services)
        {
            var stopped = new ManualResetEvent(false);
            foreach (ServiceBase service in services)
            {
                typeof(ServiceBase).GetField("stop_event", Member).SetValue(service, stopped);
                Console.WriteLine("starting " + service.ServiceName);
                Call(service, "OnStart", new object[] { new string[0] });
            }
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "stop")
                {
                    if (int.TryParse(line.Trim(), out int code))
                    {
                        foreach (ServiceBase service in services)
                        {
                            Console.WriteLine("control " + code + " to " + service.ServiceName);
                            Call(service, "OnCustomCommand", new object[] { code });
                        }
                    }
                    else if (line.Trim().Length > 0)
                    {
                        Console.WriteLine("unknown control: " + line);
                    }
                }
                stopped.Set();
            }) { IsBackground = true };
            reader.Start();
            stopped.WaitOne();
            foreach (ServiceBase service in services)
            {
                Console.WriteLine("stopping " + service.ServiceName);
                Call(service, "OnStop", new object[0]);
            }
            Console.WriteLine("stopped");
        }

        private static void Call(ServiceBase service, string method, object[] args)
        {
            try
            {
                typeof(ServiceBase).GetMethod(method, Member).Invoke(service, args);
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine(method + " failed: " + ex.InnerException);
            }
        }
    }
}
