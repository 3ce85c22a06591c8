// Stand-in for the game's web API: a small HTTP server on 127.0.0.1 that keeps the server config
// record of /api/server_configs/1. GET returns it as JSON, PATCH with application/merge-patch+json
// merges the fields sent into it; any other path answers 404.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace WebApi
{
    public sealed class GameApiServer : IDisposable
    {
        private const string ConfigPath = "/api/server_configs/1";
        private readonly HttpListener _listener = new HttpListener();
        private readonly JObject _record;

        public GameApiServer(string recordJson)
        {
            _record = JObject.Parse(recordJson);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public string Url { get; }

        public string Record
        {
            get { lock (_record) return _record.ToString(Newtonsoft.Json.Formatting.None); }
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            int status = 200;
            if (request.Url.AbsolutePath != ConfigPath) status = 404;
            else if (request.HttpMethod == "PATCH")
            {
                if (request.ContentType?.StartsWith("application/merge-patch+json") != true) status = 415;
                else
                {
                    using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
                    var patch = JObject.Parse(reader.ReadToEnd());
                    lock (_record) _record.Merge(patch);
                }
            }
            else if (request.HttpMethod != "GET") status = 405;

            var body = Encoding.UTF8.GetBytes(status == 200 ? Record : $"{{\"error\":{status}}}");
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose() => _listener.Close();
    }
}
