// Stands in for the licensing and sign-in service that Brimeto.AuthAPI talks to (the
// "licensing host"), which cannot be had here. It listens on loopback only and answers as a
// server that refuses: the app may not be used, is not licensed, has no trial and gets no signed
// lease; the configuration list fails (5xx) so local configurations stay; a trial start is
// refused. A token request issues a random token and prints it (in place of the e-mail), and a
// login checks it. No user store beyond the issued tokens.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace NORRALINServer
{
    public sealed class LicenceServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// The last token issued per e-mail address, until a login uses it.
        /// </summary>
        public ConcurrentDictionary<string, string> Tokens { get; } = new ConcurrentDictionary<string, string>();

        public LicenceServer(int port)
        {
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            _ = Serve();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch { return; }
                var request = context.Request;
                string body = new StreamReader(request.InputStream).ReadToEnd();
                var (status, answer) = Answer(request.HttpMethod, request.Url.AbsolutePath, request.QueryString["name"], body);
                var bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }
        }

        private (int, JsonNode) Answer(string method, string path, string name, string body)
        {
            var parts = path.Trim('/').Split('/');
            if (parts.Length < 2 || parts[0] != "api") return (404, new JsonObject { ["error"] = "not found" });
            switch (parts[1])
            {
                case "apps" when parts.Length == 3:
                    return (200, new JsonObject
                    {
                        ["app"] = new JsonObject
                        {
                            ["name"] = name, ["uuid"] = parts[2], ["may_use"] = false, ["licensed"] = false, ["may_buy"] = false,
                            ["trial"] = new JsonObject { ["active"] = false, ["available"] = false }
                        }
                    });
                case "configs":
                    return (503, new JsonObject { ["error"] = "no configurations served" });
                case "trial":
                    return (403, new JsonObject { ["may_use"] = false });
                case "login" when method == "POST":
                    var request = JsonNode.Parse(body);
                    string email = (string)request?["email"] ?? "";
                    if (parts.Length == 3 && parts[2] == "token")
                    {
                        string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
                        Tokens[email] = token;
                        Console.WriteLine($"Token for {email}: {token}");
                        return (200, new JsonObject { ["generated_token"] = true });
                    }
                    if (Tokens.TryGetValue(email, out var issued) && issued == (string)request?["token"] && Tokens.TryRemove(email, out _))
                        return (200, new JsonObject { ["session"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)) });
                    return (200, new JsonObject { ["invalid_token"] = true });
                default:
                    return (404, new JsonObject { ["error"] = "not found" });
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
