/*
 * WebClient subclass that applies a fixed timeout, in milliseconds, to every request it creates.
 */
using System;
using System.Net;

namespace Utility
{
    /// <summary>
    /// 带超时（毫秒）的 WebClient
    /// </summary>
    public class NewWebClient : WebClient
    {
        private readonly int timeout;

        public NewWebClient(int timeout)
        {
            this.timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            // WebClient calls GetWebRequest for each download, so every request gets the timeout;
            // 3000 means three seconds.
            request.Timeout = timeout;
            return request;
        }
    }
}
