// Stand-in for the router, a device that is not rebuilt here: a plain program that answers the TR-064
// SOAP actions POSTed to /upnp/control/NAME with the Name=value lines of a file, read again on
// every request. Lines written NAME/Name=value hold for that control URL alone. It adds NewUpTime
// (seconds since it started) and NewConnectionStatus (Disconnected for 5 s after a ForceTermination).
// Lines UserName and Password are not sent: when present, they are demanded by HTTP Basic.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace FritzBoxStandIn
{
    public class StandIn : IDisposable
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _file;
        private readonly DateTime _started = DateTime.Now;
        private DateTime _terminated = DateTime.MinValue;

        public StandIn(string prefix, string file)
        {
            _file = file;
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(() =>
            {
                // GetContext throws once the listener is closed, which ends the loop.
                while (true)
                {
                    var context = _listener.GetContext();
                    // A request that fails to be answered is logged, and the next one is served.
                    try { Answer(context); }
                    catch (Exception e) { Console.WriteLine(e.Message); }
                }
            });
        }

        static void Main(string[] args)
        {
            string prefix = args.Length > 1 ? args[1] : "http://127.0.0.1:49000/";
            using (new StandIn(prefix, args[0]))
            {
                Console.WriteLine($"Router stand-in on {prefix}, answering from {args[0]}");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string control = context.Request.Url.Segments.Last();
            // The lines for this control URL alone come last, so they win over the plain ones.
            var values = File.ReadAllLines(_file).Where(l => l.Contains('='))
                .Select(l => l.Split(new[] { '=' }, 2))
                .Where(p => !p[0].Contains('/') || p[0].StartsWith(control + "/"))
                .OrderBy(p => p[0].Contains('/'))
                .GroupBy(p => p[0].Substring(p[0].IndexOf('/') + 1))
                .ToDictionary(g => g.Key, g => g.Last()[1]);

            if (values.ContainsKey("UserName") || values.ContainsKey("Password"))
            {
                values.TryGetValue("UserName", out string user);
                values.TryGetValue("Password", out string password);
                values.Remove("UserName");
                values.Remove("Password");
                string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}"));
                if (context.Request.Headers["Authorization"] != expected)
                {
                    context.Response.StatusCode = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"router\"");
                    context.Response.Close();
                    return;
                }
            }

            string[] soapAction = context.Request.Headers["SOAPAction"].Trim('"').Split('#');
            if (soapAction[1] == "ForceTermination")
                _terminated = DateTime.Now;
            values["NewUpTime"] = ((int)(DateTime.Now - _started).TotalSeconds).ToString();
            values["NewConnectionStatus"] = DateTime.Now - _terminated < TimeSpan.FromSeconds(5) ? "Disconnected" : "Connected";

            XNamespace service = soapAction[0];
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                new XElement(Soap + "Body",
                    new XElement(service + (soapAction[1] + "Response"), new XAttribute(XNamespace.Xmlns + "u", service),
                        values.Select(v => new XElement(v.Key, v.Value)))));
            byte[] body = Encoding.UTF8.GetBytes(envelope.ToString());
            context.Response.ContentType = "text/xml; charset=\"utf-8\"";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
