/*
 * A WebClient that sends through the system proxy with the current user's credentials and applies
 * a settable timeout, in milliseconds, to each request it creates.
 */
using System;
using System.Net;

namespace TheraMon2Client.Communication
{
    class TheraMonWebClient : WebClient
    {
        public TheraMonWebClient()
        {
            var wp = WebRequest.DefaultWebProxy;
            wp.Credentials = CredentialCache.DefaultCredentials;
            Proxy = wp;
        }

        int _oldTimeOut = 5000; 

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            request.Timeout = TimeOut;
            return request;
        }

        public int TimeOut { get; set; } = 5000;

        /// <summary>
        /// Call ResetTimeOut after the temporary use; it restores the saved value and sets the
        /// saved slot back to 5000.
        /// </summary>
        public void SetTempTimeOut(int timeout)
        {
            _oldTimeOut = TimeOut;
            TimeOut = timeout;
        }

        public void ResetTimeOut()
        {
            TimeOut = _oldTimeOut;
            _oldTimeOut = 5000;
        }
    }
}
