// Stand-in for the position-info API server, which can't be had here.
// Usage: mono PositionServer.exe PREFIX DATAFILE, e.g. http://127.0.0.1:8085/ positions.json
// Serves the positions of DATAFILE (location id, location key, position and DisplayDs). A POST
// of {SCID, HASH} gets {"SUCCESS":true,"CONFDISPLAYDSDATA":"<DisplayDs as JSON>"} when SCID is a
// known position and HASH is the SHA256 of its location key, location id and position;
// otherwise {"SUCCESS":false}.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PositionServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: PositionServer.exe PREFIX DATAFILE");
                Environment.Exit(2);
            }
            Start(args[0], args[1]);
            Console.WriteLine("serving " + args[1] + " on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string prefix, string dataFile)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                    {
                        return;
                    }
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    byte[] answer = Encoding.UTF8.GetBytes(Answer(body, dataFile));
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static string Answer(string body, string dataFile)
        {
            try
            {
                JObject request = JObject.Parse(body);
                JObject position = JArray.Parse(File.ReadAllText(dataFile)).Children<JObject>()
                    .FirstOrDefault(p => (string)p["Position"] == (string)request["SCID"]);
                if (position != null && Hash((string)position["LocationKey"] + (string)position["LocationID"] + (string)position["Position"]) == (string)request["HASH"])
                {
                    Console.WriteLine("position " + position["Position"] + " served");
                    return JsonConvert.SerializeObject(new { SUCCESS = true, CONFDISPLAYDSDATA = position["DisplayDs"].ToString(Formatting.None) });
                }
                Console.WriteLine("position " + request["SCID"] + " refused");
            }
            catch (Exception ex)
            {
                Console.WriteLine("bad request: " + ex.Message);
            }
            return JsonConvert.SerializeObject(new { SUCCESS = false });
        }

        private static string Hash(string text)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                return string.Concat(sha256.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }
}
