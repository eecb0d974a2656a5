// Replacement of the app's six web services (sign-in, back end, CDS, SIS files, SIS APIs, "services"):
// one HttpListener on 127.0.0.1, all paths on one port (the app is given the same base URL for every domain).
// This file: starting and stopping, the route table, the Bearer check, the request/response helper.
// Each service's paths are in its own file (SignIn.cs, BackEnd.cs, Cds.cs, SisFiles.cs, Sis.cs, Services.cs).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace StandIn
{
    public partial class StandInServer : IDisposable
    {
        /// <summary>The committed seed data: stubs/Server/data/ (read only).</summary>
        public static string DefaultDataDir => Path.Combine(ProjectDir, "data");

        /// <summary>Run-time state when none is given: stubs/Server/state/ (git-ignored).</summary>
        public static string DefaultStateDir => Path.Combine(ProjectDir, "state");

        /// <summary>Base URL, http://127.0.0.1:port (no trailing slash).</summary>
        public string Url { get; private set; }
        public int Port { get; private set; }
        public string DataDir { get; private set; }
        public string StateDir { get; private set; }

        /// <summary>The login id the authorize page signs in. Default: the first allowed user of users.json.</summary>
        public string SignInUser { get; set; }

        /// <summary>Overrides "version" of the App_Settings_Text blob; null = as in the data.</summary>
        public string AppVersion { get; set; }

        /// <summary>Overrides "stopApp" of the App_Settings_Text blob; null = as in the data.</summary>
        public bool? StopApp { get; set; }

        public TimeSpan AccessTokenLifetime { get; set; } = TimeSpan.FromHours(1);
        public TimeSpan RefreshTokenLifetime { get; set; } = TimeSpan.FromDays(30);

        /// <summary>One line per request when set.</summary>
        public TextWriter Log { get; set; }

        HttpListener listener;
        readonly Dictionary<string, Route> routes = new Dictionary<string, Route>(StringComparer.OrdinalIgnoreCase);

        internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            PropertyNameCaseInsensitive = true,
        };

        StandInServer(string dataDir, string stateDir)
        {
            DataDir = Path.GetFullPath(dataDir ?? DefaultDataDir);
            StateDir = Path.GetFullPath(stateDir ?? DefaultStateDir);
            Directory.CreateDirectory(StateDir);
            LoadUsers();
            LoadSecret();

            MapSignIn();
            MapBackEnd();
            MapCds();
            MapSisFiles();
            MapSis();
            MapServices();
            MapDsn();
            MapProductLink();
            MapEcm();
            MapParts();
            MapServiceReports();
        }

        /// <summary>Starts the server on 127.0.0.1. port 0 = a free port. dataDir/stateDir null = the defaults.</summary>
        public static StandInServer Start(string dataDir = null, string stateDir = null, int port = 0)
        {
            StandInServer server = new StandInServer(dataDir, stateDir);
            server.Listen(port);
            return server;
        }

        public void Stop()
        {
            HttpListener l = listener;
            listener = null;
            if (l == null) return;
            // .NET's managed listener may throw while it takes down a port that a connection is being accepted on
            try { l.Stop(); l.Close(); } catch (Exception e) when (e is ObjectDisposedException || e is ArgumentNullException) { }
        }

        public void Dispose() => Stop();

        // ---- route table ----

        internal delegate void Handler(Call call);

        sealed class Route
        {
            public Handler Handler;
            public bool Bearer;
        }

        /// <summary>Adds a path. bearer: refuse the call with 401 unless it carries a valid access token (call.User is set).</summary>
        internal void Map(string method, string path, Handler handler, bool bearer = false)
        {
            routes[method + " " + path] = new Route { Handler = handler, Bearer = bearer };
        }

        // ---- listening ----

        void Listen(int port)
        {
            for (int attempt = 0; ; attempt++)
            {
                int p = port != 0 ? port : FreePort();
                HttpListener l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try
                {
                    l.Start();
                }
                catch (HttpListenerException) when (port == 0 && attempt < 5)
                {
                    l.Close();
                    continue; // the free port was taken meanwhile
                }
                listener = l;
                Port = p;
                Url = "http://127.0.0.1:" + p;
                Task.Run(() => AcceptLoop(l));
                return;
            }
        }

        static int FreePort()
        {
            TcpListener t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int p = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return p;
        }

        async Task AcceptLoop(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await l.GetContextAsync(); }
                catch (Exception) { return; } // stopped
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            Call call = new Call(ctx);
            try
            {
                Route route = null;
                // a path ending with "/*" takes the paths under it
                for (string path = call.Path; route == null && path.Length > 0; path = path.Substring(0, path.LastIndexOf('/')))
                    routes.TryGetValue(call.Method + " " + (path == call.Path ? path : path + "/*"), out route);
                if (route == null)
                    call.Error(404, "not_found", "no such path: " + call.Method + " " + call.Path);
                else if (!route.Bearer || Authenticate(call))
                    route.Handler(call);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("StandInServer: " + call.Method + " " + call.Path + ": " + e);
                try { call.Error(500, "server_error", e.Message); } catch (Exception) { }
            }
            finally
            {
                try { ctx.Response.Close(); } catch (Exception) { }
            }
            TextWriter log = Log;
            if (log != null)
                lock (log) log.WriteLine(call.Method + " " + call.Path + " -> " + call.Status);
        }

        /// <summary>The Bearer check of every protected path: 401 for a missing, bad, expired or unknown token.</summary>
        bool Authenticate(Call call)
        {
            string header = call.Request.Headers["Authorization"] ?? "";
            string token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : "";
            call.User = ReadToken(AccessKind, token);
            if (call.User != null) return true;
            call.Response.AddHeader("WWW-Authenticate", "Bearer error=\"invalid_token\"");
            call.Error(401, "invalid_token", "missing, unknown or expired access token");
            return false;
        }

        static string ProjectDir =>
            typeof(StandInServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .First(a => a.Key == "ServerProjectDir").Value;
    }

    /// <summary>One request and its response.</summary>
    internal sealed class Call
    {
        public readonly HttpListenerRequest Request;
        public readonly HttpListenerResponse Response;
        public readonly string Method;
        public readonly string Path;
        public readonly NameValueCollection Query;
        public User User;
        public int Status = 200;
        string body;

        public Call(HttpListenerContext ctx)
        {
            Request = ctx.Request;
            Response = ctx.Response;
            Method = Request.HttpMethod;
            Path = Request.Url.AbsolutePath;
            Query = HttpUtility.ParseQueryString(Request.Url.Query);
        }

        public string Body
        {
            get
            {
                if (body == null)
                    using (StreamReader r = new StreamReader(Request.InputStream, Encoding.UTF8))
                        body = r.ReadToEnd();
                return body;
            }
        }

        /// <summary>The body as form fields (application/x-www-form-urlencoded).</summary>
        public NameValueCollection Form => HttpUtility.ParseQueryString(Body);

        public void Json(object value, int status = 200) =>
            Bytes(JsonSerializer.SerializeToUtf8Bytes(value, StandInServer.JsonOptions), "application/json; charset=utf-8", status);

        public void Text(string text, string contentType = "text/plain; charset=utf-8", int status = 200) =>
            Bytes(Encoding.UTF8.GetBytes(text), contentType, status);

        public void Bytes(byte[] bytes, string contentType, int status = 200)
        {
            Status = status;
            Response.StatusCode = status;
            Response.ContentType = contentType;
            Response.ContentLength64 = bytes.Length;
            Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Redirect(string location)
        {
            Status = 302;
            Response.StatusCode = 302;
            Response.RedirectLocation = location;
            Response.ContentLength64 = 0;
        }

        public void Error(int status, string error, string description) =>
            Json(new { error, error_description = description }, status);
    }
}
