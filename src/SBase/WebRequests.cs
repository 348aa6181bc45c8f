/*
 * Sends one HTTP request described by a RequestStruct through a single shared HttpClient and
 * returns the response body as text. Every failure, from a malformed header to a non-success
 * status, is logged to the request's LogType file and turned into null, so callers only need to
 * check for null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace SBase
{
    public class WebRequests
    {
        public struct ExtraHeader
        {
            public string Name;
            public string Value;
        }

        public struct RequestStruct
        {
            public bool AuthorizeHeader;
            public string ContentType;
            public string Accept;
            public string Method;
            public Utils.LogType LogType;
            public string URL;
            public List<ExtraHeader> ExtraHeaders;
        }

        static readonly HttpClient _Client = new HttpClient();

        #region "METHODS"

        public static string DoWebRequest(RequestStruct pRequest)
        {
            try
            {
                using (HttpRequestMessage _Request = new HttpRequestMessage(new HttpMethod(pRequest.Method), pRequest.URL))
                {
                    if (!string.IsNullOrEmpty(pRequest.ContentType))
                    {
                        // The empty body exists only to carry the Content-Type header, which
                        // HttpClient accepts on content but not among the request headers.
                        _Request.Content = new StringContent(string.Empty, null, pRequest.ContentType);
                    }
                    if (!string.IsNullOrEmpty(pRequest.Accept))
                    {
                        _Request.Headers.Accept.ParseAdd(pRequest.Accept);
                    }
                    foreach (ExtraHeader _Header in pRequest.ExtraHeaders ?? new List<ExtraHeader>())
                    {
                        _Request.Headers.Add(_Header.Name, _Header.Value);
                    }

                    using (HttpResponseMessage _Response = _Client.Send(_Request))
                    {
                        // A 401 caused by a wrong key, for example, throws here, and the method
                        // then returns null.
                        _Response.EnsureSuccessStatusCode();
                        return new StreamReader(_Response.Content.ReadAsStream()).ReadToEnd();
                    }
                }
            }
            catch (Exception _Ex)
            {
                Utils.WriteLog(_Ex, pRequest.LogType);
                return null;
            }
        }

        #endregion
    }
}
