using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json.Linq;

namespace Brimeto.AuthAPI.UserStatus
{
    /// <summary>
    /// The user's side of the licensing host: leases, sign-in by e-mailed token, URLs.
    /// </summary>
    public static class Status
    {
        /// <summary>
        /// The session of the last successful login, sent by WebClient.
        /// </summary>
        internal static string Session { get; private set; }

        public static LeaseManager LeaseManagerFromData(string product, string uuid, string version, string jwkJson, bool checkForUpdates)
        {
            return new LeaseManager(new NORRALINApplication(uuid), product, version, jwkJson, checkForUpdates);
        }

        /// <summary>
        /// An absolute URL on the licensing host; api puts the path under /api.
        /// </summary>
        public static string FormURL(string path, bool api)
        {
            return $"http://{WebClient.LicensingHost}{(api ? "/api" : "")}{path}";
        }

        public static async Task<JObject> RequestToken(string email)
        {
            return await Post("/login/token", new JObject { ["email"] = email }) ?? new JObject();
        }

        public static async Task<JObject> AttemptLogin(string email, string token)
        {
            var answer = await Post("/login", new JObject { ["email"] = email, ["token"] = token });
            if (answer != null && !answer["session"].IsNullOrEmpty())
                Session = (string)answer["session"];
            return answer;
        }

        /// <summary>
        /// The DialogHost holding the parameter (a NORRALINDialogHost or an element inside it).
        /// </summary>
        public static DialogHost GetDialogHost(object commandParameter)
        {
            if (commandParameter is NORRALINDialogHost host)
                return host.DialogHost;
            var element = commandParameter as DependencyObject;
            while (element != null && element is not DialogHost)
                element = (element is Visual ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);
            return element as DialogHost;
        }

        /// <summary>
        /// Posts JSON and answers the parsed reply, or null when the host cannot be reached or
        /// refuses.
        /// </summary>
        private static async Task<JObject> Post(string path, JObject body)
        {
            try
            {
                using var wc = new WebClient();
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                return JObject.Parse(await wc.UploadStringTaskAsync(FormURL(path, true), body.ToString()));
            }
            catch (Exception ex)
            {
                NORRALINApplication.Logger.Error(ex, "Exception posting to {Path}", path);
                return null;
            }
        }
    }
}
