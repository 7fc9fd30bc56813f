using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace EVVELOR
{
    /// <summary>
    /// Posts form fields to a web page, through a proxy when one is set.
    /// </summary>
    public static class CHttp
    {
        public static WelbeTix Send_HTTP_POST(string url, SortedList<string, string> fields, bool proxy, string proxyOrNull, int proxyPort, out string response)
        {
            try
            {
                NameValueCollection values = new NameValueCollection();
                foreach (KeyValuePair<string, string> field in fields)
                {
                    values.Add(field.Key, field.Value);
                }
                using (WebClient client = new WebClient())
                {
                    if (proxy)
                    {
                        client.Proxy = new WebProxy(proxyOrNull, proxyPort);
                    }
                    response = Encoding.UTF8.GetString(client.UploadValues(url, values));
                }
                return WelbeTix.OK;
            }
            catch (Exception ex)
            {
                response = ex.Message;
                FileLogger.LogException(ex);
                return WelbeTix.Fail_Communications;
            }
        }
    }
}
