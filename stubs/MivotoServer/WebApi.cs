using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivotoServer
{
    /// <summary>
    /// Marks a method of WebApi as the handler of one route. The path may hold {name} segments,
    /// which the handler reads from Request.Params. A route needs a valid Bearer token (and, where
    /// the team restricts devices, a permitted device) unless Anonymous or AnyDevice says otherwise.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(string method, string path)
        {
            Method = method;
            Path = path;
        }

        public string Method { get; }
        public string Path { get; }
        public bool Anonymous { get; set; }
        public bool AnyDevice { get; set; }
    }

    /// <summary>
    /// An answer other than 200: the status and its JSON body.
    /// </summary>
    public class ApiError : Exception
    {
        public ApiError(int status, object body) : base(JsonConvert.SerializeObject(body))
        {
            Status = status;
            Body = body;
        }

        public int Status { get; }
        public object Body { get; }
    }

    /// <summary>
    /// One request as a handler sees it.
    /// </summary>
    public class Request
    {
        private JObject body;

        public string Method { get; internal set; }
        public string Path { get; internal set; }
        public NameValueCollection Query { get; } = new NameValueCollection();
        public NameValueCollection Headers { get; } = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
        public byte[] BodyBytes { get; internal set; } = new byte[0];
        public IPAddress RemoteAddress { get; internal set; }
        public ServerData Data { get; internal set; }
        public User User { get; internal set; }
        public Dictionary<string, string> Params { get; } = new Dictionary<string, string>();
        public string Header(string name) => Headers[name];

        /// <summary>
        /// This server's address as the request names it, e.g. http://127.0.0.1:8080.
        /// </summary>
        public string BaseUrl => "http://" + Header("Host");

        /// <summary>
        /// The JSON body; an empty body reads as an empty object.
        /// </summary>
        public JObject Body
        {
            get
            {
                if (body == null)
                {
                    var text = Encoding.UTF8.GetString(BodyBytes);
                    body = text.Trim().Length == 0 ? new JObject() : JObject.Parse(text);
                }
                return body;
            }
        }

        public string Str(string name) => (string)Body[name];
    }

    /// <summary>
    /// An answer as it is written: status, headers (Content-Type and others) and body.
    /// </summary>
    public class Reply
    {
        public int Status { get; set; } = 200;
        public string ContentType { get; set; } = "application/octet-stream";
        public NameValueCollection Headers { get; } = new NameValueCollection();
        public byte[] Body { get; set; } = new byte[0];

        public static Reply Json(int status, object body) => new Reply
        {
            Status = status,
            ContentType = "application/json; charset=utf-8",
            Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)),
        };
    }

    /// <summary>
    /// The service's web API on 127.0.0.1 over the data folder. A handler returns the object to
    /// answer with (200, JSON) or a Reply, or throws ApiError.
    /// </summary>
    public partial class WebApi
    {
        private class Route
        {
            internal RouteAttribute Attr;
            internal Regex Path;
            internal MethodInfo Handler;
        }

        private class Token
        {
            internal string Login;
            internal DateTime Expires;
        }

        private readonly string dataDir;
        private readonly int afpPort;
        private readonly object sync = new object();
        private readonly Dictionary<string, Token> accessTokens = new Dictionary<string, Token>();
        private readonly Dictionary<string, (string login, string access)> refreshTokens = new Dictionary<string, (string, string)>();
        private readonly List<Route> routes;
        private TcpListener listener;

        public int Port { get; private set; }

        /// <summary>
        /// Port 0 takes a free port; Port tells which once started. afpPort is the AFP part's port
        /// (the team's afps_url), or -1 when there is none.
        /// </summary>
        public WebApi(string dataDir, int port, int afpPort = -1)
        {
            this.dataDir = System.IO.Path.GetFullPath(dataDir);
            this.afpPort = afpPort;
            Port = port;
            routes = GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .SelectMany(m => m.GetCustomAttributes<RouteAttribute>().Select(a => new Route
                {
                    Attr = a,
                    Handler = m,
                    Path = new Regex("^" + Regex.Replace(a.Path, @"\{(\w+)\}", "(?<$1>[^/]+)") + "$"),
                }))
                // A plain segment wins over a {name}: /users/me before /users/{id}.
                .OrderBy(r => r.Attr.Path.Count(c => c == '{'))
                .ToList();
        }

        public void Start()
        {
            var l = new TcpListener(IPAddress.Loopback, Port);
            l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            listener = l;
            new Thread(() => Accept(l)) { IsBackground = true, Name = "HTTP accept" }.Start();
        }

        public void Stop()
        {
            listener?.Stop();
            listener = null;
        }

        private void Accept(TcpListener l)
        {
            try
            {
                while (true)
                {
                    var client = l.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "HTTP connection" }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // Stopped.
            }
        }

        /// <summary>
        /// HTTP/1.1, one request a connection: reads it (Content-Length or chunked body, answering
        /// Expect: 100-continue), answers and closes.
        /// </summary>
        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                Reply reply;
                try
                {
                    var req = ReadRequest(stream);
                    req.RemoteAddress = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
                    reply = Dispatch(req);
                }
                catch (IOException)
                {
                    return;
                }
                var head = new StringBuilder($"HTTP/1.1 {reply.Status} {(HttpStatusCode)reply.Status}\r\n");
                head.Append($"Content-Type: {reply.ContentType}\r\nContent-Length: {reply.Body.Length}\r\nConnection: close\r\n");
                foreach (var name in reply.Headers.AllKeys)
                    head.Append($"{name}: {reply.Headers[name]}\r\n");
                var bytes = Encoding.UTF8.GetBytes(head.Append("\r\n").ToString());
                try
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Write(reply.Body, 0, reply.Body.Length);
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        private static Request ReadRequest(Stream stream)
        {
            var line = ReadLine(stream).Split(' ');
            if (line.Length < 3) throw new IOException("Not an HTTP request");
            var target = line[1].Split(new[] { '?' }, 2);
            var req = new Request { Method = line[0], Path = Uri.UnescapeDataString(target[0]) };
            if (target.Length > 1)
                foreach (var pair in target[1].Split('&').Where(p => p.Length > 0))
                {
                    var kv = pair.Split(new[] { '=' }, 2);
                    req.Query.Add(Unescape(kv[0]), kv.Length > 1 ? Unescape(kv[1]) : "");
                }
            for (var h = ReadLine(stream); h.Length > 0; h = ReadLine(stream))
            {
                var colon = h.IndexOf(':');
                if (colon > 0) req.Headers.Add(h.Substring(0, colon).Trim(), h.Substring(colon + 1).Trim());
            }
            if (string.Equals(req.Header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase))
            {
                var cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(cont, 0, cont.Length);
            }
            var body = new MemoryStream();
            if (string.Equals(req.Header("Transfer-Encoding"), "chunked", StringComparison.OrdinalIgnoreCase))
            {
                for (var size = Convert.ToInt32(ReadLine(stream).Split(';')[0], 16); size > 0; size = Convert.ToInt32(ReadLine(stream).Split(';')[0], 16))
                {
                    Copy(stream, body, size);
                    ReadLine(stream);
                }
                while (ReadLine(stream).Length > 0) { }
            }
            else if (long.TryParse(req.Header("Content-Length"), out var length))
                Copy(stream, body, length);
            req.BodyBytes = body.ToArray();
            return req;
        }

        private static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        private static string ReadLine(Stream stream)
        {
            var line = new List<byte>();
            for (var b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0) throw new IOException("Connection closed");
                if (b != '\r') line.Add((byte)b);
            }
            return Encoding.UTF8.GetString(line.ToArray());
        }

        private static void Copy(Stream from, Stream to, long count)
        {
            var buf = new byte[65536];
            while (count > 0)
            {
                var n = from.Read(buf, 0, (int)Math.Min(buf.Length, count));
                if (n <= 0) throw new IOException("Connection closed");
                to.Write(buf, 0, n);
                count -= n;
            }
        }

        private Reply Dispatch(Request req)
        {
            try
            {
                Match match = null;
                var route = routes.FirstOrDefault(r => r.Attr.Method == req.Method && (match = r.Path.Match(req.Path)).Success)
                    ?? throw new ApiError(404, new { error = "not_found", message = req.Path });
                foreach (var name in route.Path.GetGroupNames().Where(n => !char.IsDigit(n[0])))
                    req.Params[name] = match.Groups[name].Value;
                req.Data = ServerData.Load(dataDir);
                if (!route.Attr.Anonymous)
                    req.User = Authorize(req, route.Attr.AnyDevice);
                try
                {
                    var result = route.Handler.Invoke(this, new object[] { req });
                    return result as Reply ?? Reply.Json(200, result);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            }
            catch (ApiError e)
            {
                return Reply.Json(e.Status, e.Body);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return Reply.Json(500, new { error = "server_error", message = e.Message });
            }
        }

        /// <summary>
        /// The user of the request's Bearer token, which must be known and not expired. Where the
        /// team restricts devices, the request's device must be permitted too (except AnyDevice).
        /// </summary>
        private User Authorize(Request req, bool anyDevice)
        {
            var auth = req.Header("Authorization") ?? "";
            Token token;
            lock (sync)
                accessTokens.TryGetValue(auth.StartsWith("Bearer ") ? auth.Substring(7) : "", out token);
            var user = token != null && token.Expires > DateTime.UtcNow ? req.Data.FindUser(token.Login) : null;
            if (user == null)
                throw new ApiError(401, new { error = "invalid_token", message = "The access token is invalid or expired." });
            if ((bool?)req.Data.Enterprise["payment_required"] == true)
                throw new ApiError(402, new { error = "payment_required", message = "The team's payment is due." });
            if (!anyDevice)
                CheckDevice(req, user);
            return user;
        }

        /// <summary>
        /// A random token: 32 bytes in hex.
        /// </summary>
        private static string NewSecret()
        {
            var b = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(b);
            return string.Concat(b.Select(x => x.ToString("x2")));
        }

        /// <summary>
        /// A file of the state the server keeps itself, under &lt;dataDir&gt;/.mivoto/.
        /// </summary>
        private string StateFile(params string[] names)
        {
            var file = System.IO.Path.Combine(new[] { dataDir, ".mivoto" }.Concat(names).ToArray());
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            return file;
        }
    }
}
