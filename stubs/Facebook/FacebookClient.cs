// Stand-in for the Facebook SDK (FacebookClient, FacebookMediaStream) and for Facebook's sign-in
// and Graph service, which a desktop run here can't reach. Only the members that FastFotoWin
// calls, written from those calls. The "service" is a local folder (FASTFOTO_FACEBOOK_FOLDER, or
// FacebookStandIn under the local application data): each album is a subfolder holding its
// photos and an album.json. Sign-in is a local page that hands back a stand-in token at once.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Facebook
{
    public class FacebookClient
    {
        private const string _tokenPrefix = "standin_";
        private const string _userId = "standin_user";
        private readonly string _accessToken;

        public FacebookClient()
        {
        }

        public FacebookClient(string accessToken)
        {
            _accessToken = accessToken;
        }

        private static string storageFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("FASTFOTO_FACEBOOK_FOLDER");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FacebookStandIn");
                return Directory.CreateDirectory(folder).FullName;
            }
        }

        /// <summary>
        /// A local sign-in page that goes straight on to the redirect address with a token, as the
        /// real page does once the user has signed in.
        /// </summary>
        public Uri GetLoginUrl(object parameters)
        {
            var values = ToDictionary(parameters);
            var redirect = string.Format("{0}#access_token={1}{2}&expires_in=3600", values["redirect_uri"], _tokenPrefix, Guid.NewGuid().ToString("N"));
            var page = Path.Combine(storageFolder, "login.html");
            File.WriteAllText(page, "<html><head><meta http-equiv=\"refresh\" content=\"0;url=" + redirect + "\"></head><body>Facebook stand-in: signing in.</body></html>");
            return new Uri(page);
        }

        public Task<object> GetTaskAsync(string path)
        {
            return GetTaskAsync(path, null);
        }

        public Task<object> GetTaskAsync(string path, object parameters)
        {
            return Task.Run<object>(() =>
            {
                CheckToken();
                if (path == "me")
                    return Expando(new Dictionary<string, object> { ["id"] = _userId, ["name"] = Environment.UserName });
                if (path == "me/albums")
                {
                    var albums = Directory.GetDirectories(storageFolder).Select(ReadAlbum).Where(album => album != null).ToList();
                    return Expando(new Dictionary<string, object> { ["data"] = albums });
                }
                throw new InvalidOperationException("(GraphMethodException - #100) Unsupported get request: " + path);
            });
        }

        public Task<object> PostTaskAsync(string path, object parameters)
        {
            return Task.Run<object>(() =>
            {
                CheckToken();
                var values = ToDictionary(parameters);
                if (path == "me/albums")
                {
                    var id = "album_" + Guid.NewGuid().ToString("N").Substring(0, 12);
                    var folder = Directory.CreateDirectory(Path.Combine(storageFolder, id)).FullName;
                    File.WriteAllText(Path.Combine(folder, "album.json"), new JObject { ["name"] = (string)values["name"], ["message"] = values["message"] as string }.ToString());
                    return Expando(new Dictionary<string, object> { ["id"] = id });
                }
                if (path.EndsWith("/photos"))
                {
                    var album = path.Substring(0, path.Length - "/photos".Length);
                    var folder = Directory.CreateDirectory(Path.Combine(storageFolder, album)).FullName;
                    var media = (FacebookMediaStream)values["source"];
                    // The photo is stored under its own file name, so a second photo with the same
                    // name in one album replaces the first, whereas Facebook keeps both.
                    using (var file = File.Create(Path.Combine(folder, Path.GetFileName(media.FileName))))
                        media.GetValue().CopyTo(file);
                    return Expando(new Dictionary<string, object> { ["id"] = "photo_" + Guid.NewGuid().ToString("N").Substring(0, 12) });
                }
                throw new InvalidOperationException("(GraphMethodException - #100) Unsupported post request: " + path);
            });
        }

        private void CheckToken()
        {
            if (_accessToken == null || !_accessToken.StartsWith(_tokenPrefix))
                throw new InvalidOperationException("(OAuthException - #190) Invalid OAuth access token.");
        }

        private static object ReadAlbum(string folder)
        {
            var file = Path.Combine(folder, "album.json");
            if (!File.Exists(file))
                return null;
            var album = JObject.Parse(File.ReadAllText(file));
            return Expando(new Dictionary<string, object> { ["id"] = Path.GetFileName(folder), ["name"] = (string)album["name"], ["can_upload"] = true });
        }

        private static object Expando(Dictionary<string, object> values)
        {
            IDictionary<string, object> expando = new ExpandoObject();
            foreach (var pair in values)
                expando[pair.Key] = pair.Value;
            return expando;
        }

        private static IDictionary<string, object> ToDictionary(object parameters)
        {
            if (parameters is IDictionary<string, object> dictionary)
                return dictionary;
            return parameters?.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).ToDictionary(p => p.Name, p => p.GetValue(parameters))
                ?? new Dictionary<string, object>();
        }
    }

    /// <summary>
    /// A file to post, with its name and type.
    /// </summary>
    public class FacebookMediaStream : IDisposable
    {
        private Stream _value;

        public string ContentType { get; set; }
        public string FileName { get; set; }

        public FacebookMediaStream SetValue(Stream value)
        {
            _value = value;
            return this;
        }

        public Stream GetValue()
        {
            return _value;
        }

        public void Dispose()
        {
            _value?.Dispose();
        }
    }
}
