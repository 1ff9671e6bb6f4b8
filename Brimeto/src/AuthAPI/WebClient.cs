using System;
using System.Net;

namespace Brimeto.AuthAPI
{
    /// <summary>
    /// Sends the session of the last login with every request to the licensing host.
    /// </summary>
    public class WebClient : System.Net.WebClient
    {
        /// <summary>
        /// host[:port] of the licensing service, from the NORRALIN_LICENSING_HOST setting.
        /// </summary>
        public static string LicensingHost { get; set; } =
            Environment.GetEnvironmentVariable("NORRALIN_LICENSING_HOST") ?? "localhost:5080";

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (UserStatus.Status.Session != null)
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + UserStatus.Status.Session;
            return request;
        }
    }
}
