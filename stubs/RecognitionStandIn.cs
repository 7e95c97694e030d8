// Stand-in for the name-recognition web service (cannot be had here): HTTP on 127.0.0.1, answering a POST of
// {permit, texts, method} with one entry per text, {"1": {"idScenario", "meaningObject": [...]}}, the meaning objects
// found in the text itself: the pack piece quantity ("PackPieceQty": "N10", "№ 20", "10 шт") and the volume or
// dosage ("Vol": "500 мг", "5 мл"). A text with neither gets an empty list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class RecognitionStandIn : IDisposable
    {
        private static readonly (string pattern, string levelname, Regex regex)[] Patterns =
        {
            ("PackPieceQty", "Количество в упаковке", new Regex(@"(?:[N№]\s*(\d+))|(?:(\d+)\s*(?:шт|таб|капс)\b)", RegexOptions.IgnoreCase)),
            ("Vol", "Дозировка", new Regex(@"(\d+(?:[.,]\d+)?)\s*(мг|мкг|мл|г|ме)(?![а-яa-z])", RegexOptions.IgnoreCase)),
        };

        private readonly HttpListener _listener = new HttpListener();

        public int Port { get; }
        public string Url => $"http://127.0.0.1:{Port}/api/pars/MeaningObjects";

        public static RecognitionStandIn Start(int port = 0) => new RecognitionStandIn(port);

        private RecognitionStandIn(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Loop);
        }

        public void Dispose() => _listener.Close();

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                var req = JObject.Parse(new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd());
                var answer = new JArray();
                foreach (var text in req["texts"] ?? new JArray())
                    answer.Add(new JObject { ["1"] = new JObject { ["idScenario"] = req["method"], ["meaningObject"] = Meanings(text.ToString()) } });
                var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes);
                ctx.Response.Close();
            }
        }

        public static JArray Meanings(string text)
        {
            var ret = new JArray();
            uint id = 0;
            foreach (var (pattern, levelname, regex) in Patterns)
                foreach (Match m in regex.Matches(text))
                    ret.Add(new JObject
                    {
                        ["val"] = pattern == "Vol" ? m.Groups[1].Value + " " + m.Groups[2].Value.ToLowerInvariant() : m.Groups[1].Value + m.Groups[2].Value,
                        ["level"] = 1, ["levelname"] = levelname, ["id"] = ++id, ["name"] = m.Value,
                        ["shortname"] = m.Value, ["pattern"] = pattern,
                    });
            return ret;
        }
    }
}
