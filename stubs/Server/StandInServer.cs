// Stand-in for the app's servers (locations, promos, geo-IP, Places, token report, validity check):
// a small HTTP server on 127.0.0.1 that answers from the data files beside it. Not a real service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace ElneTro.Server
{
    /// <summary>
    /// Stand-in for the app's servers on 127.0.0.1, answering from the files in data/.
    /// </summary>
    public class StandInServer
    {
        private const string TokenKey = "YOUR_TOKEN_KEY";
        private static readonly TimeSpan TokenWindow = TimeSpan.FromMinutes(5);

        private readonly object gate = new object();
        private HttpListener listener;
        private Thread loop;

        /// <summary>
        /// Each request received, as "METHOD /path?query".
        /// </summary>
        public List<string> Requests { get; } = new List<string>();

        /// <summary>
        /// The JSON body of each accepted token report.
        /// </summary>
        public List<string> TokenReports { get; } = new List<string>();

        /// <summary>
        /// The folder the data files are read from (default: data/ beside this assembly).
        /// </summary>
        public string DataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "data");

        /// <summary>
        /// The base URL once started, ending with "/".
        /// </summary>
        public string BaseUrl { get; private set; }

        /// <summary>
        /// Starts listening on 127.0.0.1 (port 0 picks a free one) and returns the base URL.
        /// </summary>
        public string Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            BaseUrl = $"http://127.0.0.1:{port}/";
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            loop = new Thread(Serve) { IsBackground = true, Name = "StandInServer" };
            loop.Start();
            return BaseUrl;
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Stop()
        {
            try
            {
                listener?.Stop();
                listener?.Close();
            }
            catch (ObjectDisposedException)
            {
            }

            listener = null;
        }

        private void Serve()
        {
            var current = listener;
            while (current != null && current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = current.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var line = request.HttpMethod + " " + request.Url.PathAndQuery;
            lock (gate)
            {
                Requests.Add(line);
            }

            Console.WriteLine("[Server] " + line);
            int status;
            string body;
            try
            {
                (status, body) = Answer(request);
            }
            catch (Exception ex)
            {
                (status, body) = (500, ex.Message);
            }

            try
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = body.StartsWith("{") || body.StartsWith("[")
                    ? "application/json" : "text/plain";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        private (int, string) Answer(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            var get = request.HttpMethod == "GET";

            if (get && parts.Length == 2 && (parts[0] == "locations" || parts[0] == "promos"))
            {
                return FromFile(Path.Combine(parts[0], parts[1] + ".json"));
            }

            if (get && path == "/geoip")
            {
                return FromFile("geoip.json");
            }

            if (get && path == "/maps/api/place/autocomplete/json")
            {
                return (200, Autocomplete(request.QueryString["input"] ?? ""));
            }

            if (get && path == "/maps/api/place/details/json")
            {
                return Details(request.QueryString["place_id"] ?? "");
            }

            if (get && path == "/app/isValid")
            {
                return (200, "false\n");
            }

            if (request.HttpMethod == "POST" && path == "/app/tokenidpost.php")
            {
                string json;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    json = reader.ReadToEnd();
                }

                if (!BearerIsValid(request.Headers["Authorization"]))
                {
                    Console.WriteLine("[Server] token report refused (bad bearer)");
                    return (401, "unauthorized");
                }

                lock (gate)
                {
                    TokenReports.Add(json);
                }

                Console.WriteLine("[Server] token report " + json);
                return (200, "{\"ok\":true}");
            }

            return (404, "not found");
        }

        private (int, string) FromFile(string relative)
        {
            var file = Path.Combine(DataPath, relative);
            if (!File.Exists(file))
            {
                return (404, "not found");
            }

            return (200, File.ReadAllText(file));
        }

        private static bool BearerIsValid(string header)
        {
            if (header == null || !header.StartsWith("Bearer ", StringComparison.Ordinal))
            {
                return false;
            }

            byte[] raw;
            try
            {
                raw = Convert.FromBase64String(header.Substring(7).Trim());
            }
            catch (FormatException)
            {
                return false;
            }

            var key = Encoding.ASCII.GetBytes(TokenKey);
            if (raw.Length != 8 + key.Length || !raw.Skip(8).SequenceEqual(key))
            {
                return false;
            }

            DateTime sent;
            try
            {
                sent = DateTime.FromBinary(BitConverter.ToInt64(raw, 0)).ToUniversalTime();
            }
            catch (ArgumentException)
            {
                return false;
            }

            return (DateTime.UtcNow - sent).Duration() <= TokenWindow;
        }

        private List<JsonElement> Cities()
        {
            var text = File.ReadAllText(Path.Combine(DataPath, "cities.json"));
            return JsonSerializer.Deserialize<List<JsonElement>>(text);
        }

        /// <summary>
        /// Only the input parameter is read here, and matching is a case-blind prefix of a city
        /// name in cities.json. Google's Places Autocomplete needs a key and honours filters such
        /// as types or components, but this stub ignores them. Its predictions also carry fields
        /// like terms, types and matched_substrings, which are left out.
        /// </summary>
        private string Autocomplete(string input)
        {
            var predictions = Cities()
                .Where(c => input.Length > 0
                    && c.GetProperty("name").GetString().StartsWith(input, StringComparison.OrdinalIgnoreCase))
                .Select(c => new
                {
                    description = c.GetProperty("name").GetString() + ", " + c.GetProperty("region").GetString() + ", USA",
                    place_id = c.GetProperty("place_id").GetString(),
                    structured_formatting = new
                    {
                        main_text = c.GetProperty("name").GetString(),
                        secondary_text = c.GetProperty("region").GetString() + ", USA",
                    },
                })
                .ToList();
            return JsonSerializer.Serialize(new
            {
                status = predictions.Count > 0 ? "OK" : "ZERO_RESULTS",
                predictions,
            });
        }

        /// <summary>
        /// Only place_id is read, and the result holds just name and geometry.location. Google's
        /// Place Details needs a key, and the key and the fields parameter are both ignored in this
        /// stub. The Google service also returns more of the place, such as its formatted address.
        /// </summary>
        private (int, string) Details(string placeId)
        {
            var city = Cities().FirstOrDefault(c => c.GetProperty("place_id").GetString() == placeId);
            if (city.ValueKind == JsonValueKind.Undefined)
            {
                return (200, "{\"status\":\"NOT_FOUND\"}");
            }

            return (200, JsonSerializer.Serialize(new
            {
                status = "OK",
                result = new
                {
                    name = city.GetProperty("name").GetString(),
                    geometry = new
                    {
                        location = new
                        {
                            lat = city.GetProperty("lat").GetDouble(),
                            lng = city.GetProperty("lng").GetDouble(),
                        },
                    },
                },
            }));
        }
    }
}
