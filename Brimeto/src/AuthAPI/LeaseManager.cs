using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Brimeto.AuthAPI
{
    public class LeaseState
    {
        internal LeaseState(bool mayUse)
        {
            MayUse = mayUse;
        }

        public bool MayUse { get; }
    }

    /// <summary>
    /// The licence of one product: the licensing host's app object and the lease it signed.
    /// </summary>
    public class LeaseManager : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public NORRALINApplication Application { get; }
        public LeaseState LeaseState { get; private set; } = new LeaseState(false);
        public string Client { get; private set; }
        public ObservableCollection<AppHelpEntry> AppHelpEntries { get; } = new ObservableCollection<AppHelpEntry>();
        public string Product { get; }
        public string Version { get; }
        public bool CheckForUpdates { get; }
        private readonly string jwkJson;

        internal LeaseManager(NORRALINApplication application, string product, string version, string jwkJson, bool checkForUpdates)
        {
            Application = application;
            Product = product;
            Version = version;
            this.jwkJson = jwkJson;
            CheckForUpdates = checkForUpdates;
        }

        /// <summary>
        /// Asks the licensing host for the product. Without an answer the app keeps its state, and
        /// the lease is refused.
        /// </summary>
        public async Task CheckLicense()
        {
            JObject answer = null;
            try
            {
                using var wc = new WebClient();
                answer = JObject.Parse(await wc.DownloadStringTaskAsync(UserStatus.Status.FormURL(
                    $"/apps/{Application.Uuid}?name={Uri.EscapeDataString(Product)}&version={Uri.EscapeDataString(Version)}", true)));
            }
            catch (Exception ex)
            {
                NORRALINApplication.Logger.Error(ex, "Exception checking the licence");
            }
            if (answer?["app"] is JObject app)
            {
                Application.UpdateFromJson(app);
                if (CheckForUpdates && System.Version.TryParse(Application.Version, out var latest) && System.Version.TryParse(Version, out var own))
                    Application.AppNeedsUpdate = latest > own;
            }
            Client = (string)answer?["client"];
            LeaseState = new LeaseState(VerifyLease((string)answer?["lease"]));
        }

        /// <summary>
        /// The lease is a JWS (RS256) signed with the product key; MayUse comes from its payload.
        /// Any fault (no lease, bad key, bad signature, expired) refuses.
        /// </summary>
        private bool VerifyLease(string lease)
        {
            try
            {
                var parts = lease.Split('.');
                var jwk = JObject.Parse(jwkJson);
                using var rsa = RSA.Create();
                rsa.ImportParameters(new RSAParameters { Modulus = Base64Url((string)jwk["n"]), Exponent = Base64Url((string)jwk["e"]) });
                if (parts.Length != 3 || !rsa.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), Base64Url(parts[2]),
                        HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    return false;
                var payload = JObject.Parse(Encoding.UTF8.GetString(Base64Url(parts[1])));
                return (bool)payload["may_use"] && DateTimeOffset.FromUnixTimeSeconds((long)payload["exp"]) > DateTimeOffset.UtcNow;
            }
            catch (Exception ex)
            {
                NORRALINApplication.Logger.Warn(ex, "Lease refused");
                return false;
            }
        }

        private static byte[] Base64Url(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }

        /// <summary>
        /// Replaces the help menu with the given entries and, if not null, one more entry.
        /// </summary>
        public void ResetAppHelpEntries(IEnumerable<AppHelpEntry> entries, AppHelpEntry entry)
        {
            AppHelpEntries.Clear();
            foreach (var e in entries ?? Array.Empty<AppHelpEntry>())
                AppHelpEntries.Add(e);
            if (entry != null)
                AppHelpEntries.Add(entry);
        }
    }
}
