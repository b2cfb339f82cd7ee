// Stand-in for Google's sign-in (OAuth 2.0) and Drive services, for runs and tests on this
// machine: it listens on 127.0.0.1 only, answers the requests that GoogleDriveUtility makes, and
// keeps the uploaded files in a folder, one subfolder per Drive folder. Written from
// GoogleDriveUtility's calls; not the real services.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace GoogleDriveService
{
    public class GoogleDriveStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, bool> _codes = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, bool> _accessTokens = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, bool> _refreshTokens = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, string> _folders = new ConcurrentDictionary<string, string>();
        private int _counter;

        public string storageFolder { get; }
        public string url { get; }

        /// <summary>
        /// Starts listening on 127.0.0.1 at the given port (0: a free one).
        /// </summary>
        public GoogleDriveStandIn(string storageFolder, int port = 0)
        {
            this.storageFolder = storageFolder;
            Directory.CreateDirectory(storageFolder);
            if (port == 0)
            {
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(url + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "google_drive_stand_in" }.Start();
        }

        /// <summary>
        /// Makes a later request with this access token fail, as when the user revokes access.
        /// </summary>
        public void RevokeAll()
        {
            _accessTokens.Clear();
            _refreshTokens.Clear();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            int status = 200;
            string contentType = "application/json", text;
            try
            {
                if (path == "/o/oauth2/auth")
                {
                    var code = NewId("code");
                    _codes[code] = true;
                    contentType = "text/html";
                    // A code is issued at once, with no one signing in, and is handed back in the
                    // page title.
                    text = "<html><head><title>Success code=" + code + "</title></head><body>Signed in.</body></html>";
                }
                else if (path == "/Logout")
                {
                    contentType = "text/html";
                    text = "<html><head><title>Signed out</title></head><body>Signed out.</body></html>";
                }
                else if (path == "/o/oauth2/token" && request.HttpMethod == "POST")
                    text = Token(HttpUtility.ParseQueryString(ReadBody(request)), ref status);
                else if (path == "/oauth2/v1/tokeninfo")
                    text = _accessTokens.ContainsKey(request.QueryString["access_token"] ?? "") ? "{\"expires_in\":3600}" : Refuse(ref status, 400);
                else if (!IsAuthorized(request))
                    text = Refuse(ref status, 401);
                else if (path == "/drive/v3/files" && request.HttpMethod == "POST")
                    text = CreateFolder(JObject.Parse(ReadBody(request)));
                else if (path.StartsWith("/drive/v3/files/"))
                {
                    var id = Uri.UnescapeDataString(path.Substring("/drive/v3/files/".Length));
                    // Only folders made in this run are found, and each is reported as not
                    // trashed; real Drive also finds files and gives more fields.
                    text = _folders.ContainsKey(id) ? new JObject { ["id"] = id, ["trashed"] = false }.ToString() : Refuse(ref status, 404);
                }
                else if (path == "/upload/drive/v3/files" && request.HttpMethod == "POST")
                    text = Upload(request, ref status);
                else
                    text = Refuse(ref status, 404);
            }
            catch (Exception e)
            {
                text = Refuse(ref status, 400);
                Console.Error.WriteLine(e);
            }

            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Token(System.Collections.Specialized.NameValueCollection form, ref int status)
        {
            bool ignored;
            bool granted = form["grant_type"] == "authorization_code" ? _codes.TryRemove(form["code"] ?? "", out ignored)
                : form["grant_type"] == "refresh_token" && _refreshTokens.ContainsKey(form["refresh_token"] ?? "");
            if (!granted)
                return Refuse(ref status, 400);

            // These tokens never expire, whatever expires_in says, and only RevokeAll ends them;
            // Google's access tokens lapse after the stated time.
            var tokens = new JObject { ["access_token"] = NewId("access"), ["expires_in"] = 3600, ["token_type"] = "Bearer" };
            _accessTokens[(string)tokens["access_token"]] = true;
            if (form["grant_type"] == "authorization_code")
            {
                tokens["refresh_token"] = NewId("refresh");
                _refreshTokens[(string)tokens["refresh_token"]] = true;
            }
            return tokens.ToString();
        }

        private string CreateFolder(JObject folder)
        {
            var id = NewId("folder");
            _folders[id] = (string)folder["name"];
            Directory.CreateDirectory(Path.Combine(storageFolder, id));
            return new JObject { ["id"] = id, ["name"] = folder["name"] }.ToString();
        }

        /// <summary>
        /// A multipart/related body: the JSON metadata part, then the file's bytes.
        /// </summary>
        private string Upload(HttpListenerRequest request, ref int status)
        {
            var boundary = Regex.Match(request.ContentType ?? "", "boundary=([^;]+)").Groups[1].Value;
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            var latin = Encoding.GetEncoding("ISO-8859-1").GetString(body);
            var parts = latin.Split(new[] { "--" + boundary }, StringSplitOptions.None);
            if (parts.Length < 3)
                return Refuse(ref status, 400);
            var metadata = JObject.Parse(parts[1].Substring(parts[1].IndexOf("\r\n\r\n") + 4).Trim());
            var filePart = parts[2];
            var content = filePart.Substring(filePart.IndexOf("\r\n\r\n") + 4);
            content = content.Substring(0, content.Length - 2);
            var parent = (string)metadata["parents"]?.First;
            if (parent == null || !_folders.ContainsKey(parent))
                return Refuse(ref status, 404);
            // Only the first parent counts, and the file is saved under its given name. An upload
            // whose name is already in that folder replaces the earlier file, whereas Drive keeps
            // both.
            File.WriteAllBytes(Path.Combine(storageFolder, parent, Path.GetFileName((string)metadata["name"])), Encoding.GetEncoding("ISO-8859-1").GetBytes(content));
            return new JObject { ["id"] = NewId("file"), ["name"] = metadata["name"] }.ToString();
        }

        private bool IsAuthorized(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"] ?? "";
            return header.StartsWith("Bearer ") && _accessTokens.ContainsKey(header.Substring("Bearer ".Length));
        }

        private static string Refuse(ref int status, int code)
        {
            status = code;
            return "{\"error\":\"" + (code == 404 ? "not_found" : code == 401 ? "unauthorized" : "invalid_request") + "\"}";
        }

        private string NewId(string kind)
        {
            return kind + "_" + Interlocked.Increment(ref _counter) + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
