// Replacement for the PS.FritzBox.API package (served by no registry here): a small TR-064 client,
// only the members this program calls. This file holds the SOAP call that every client shares.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace PS.FritzBox.API
{
    public class ConnectionSettings
    {
        public string BaseUrl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>Time-out in milliseconds.</summary>
        public int Timeout { get; set; }
    }

    public abstract class SoapClient
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly HttpClient _http;
        private readonly string _url;
        private readonly string _serviceType;

        protected SoapClient(ConnectionSettings settings, string serviceType, string controlUrl)
        {
            var handler = new HttpClientHandler { Credentials = new NetworkCredential(settings.UserName, settings.Password) };
            _http = new HttpClient(handler) { Timeout = System.TimeSpan.FromMilliseconds(settings.Timeout) };
            _url = settings.BaseUrl.TrimEnd('/') + controlUrl;
            _serviceType = serviceType;
        }

        /// <summary>
        /// POSTs the action with its in arguments (name, value pairs) and returns the out arguments by name.
        /// </summary>
        protected async Task<Dictionary<string, string>> InvokeAsync(string action, params string[] arguments)
        {
            XNamespace service = _serviceType;
            var call = new XElement(service + action, new XAttribute(XNamespace.Xmlns + "u", _serviceType));
            for (int i = 0; i < arguments.Length; i += 2)
                call.Add(new XElement(arguments[i], arguments[i + 1]));
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", call));

            var request = new HttpRequestMessage(HttpMethod.Post, _url)
            {
                Content = new StringContent(envelope.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml")
            };
            request.Content.Headers.ContentType.CharSet = "\"utf-8\"";
            request.Headers.TryAddWithoutValidation("SOAPAction", $"\"{_serviceType}#{action}\"");

            using (var response = await _http.SendAsync(request).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                var answer = XDocument.Load(await response.Content.ReadAsStreamAsync().ConfigureAwait(false));
                return answer.Descendants(service + (action + "Response")).Single()
                    .Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
            }
        }
    }
}
