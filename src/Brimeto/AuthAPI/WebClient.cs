using System;
using System.Net;
using System.Text;
using Brimeto.Utils;

namespace Brimeto.AuthAPI
{
    /// <summary>
    /// A System.Net.WebClient that sends the signed-in session with every request it makes.
    /// </summary>
    public class WebClient : System.Net.WebClient
    {
        private static string _licensingHost;

        /// <summary>
        /// host[:port] of the licensing service. Unless the caller sets it, it is read from the
        /// LicensingHost value under Software/Brimeto.
        /// </summary>
        public static string LicensingHost
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_licensingHost))
                {
                    using (var key = RegistryHelper.GetRegistryKey("Software/Brimeto", false))
                        _licensingHost = key?.GetValue("LicensingHost") as string;
                }
                return _licensingHost;
            }
            set => _licensingHost = value;
        }

        /// <summary>
        /// The signed-in user's session, null before sign-in.
        /// </summary>
        internal static string Session { get; set; }

        public WebClient()
        {
            Encoding = Encoding.UTF8;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (!string.IsNullOrEmpty(Session))
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + Session;
            return request;
        }
    }
}
