// STAND-IN for Zapper's web API, a server that is not to be had here: an HttpListener on 127.0.0.1 that serves the payments of a JSON file,
// re-read on each request: { "merchantId": 11, "siteId": 22, "apiKey": "...", "payments": [ { "invoiceExternalReference": "Table_1", ... } ] }
// dotnet run --project stubs -- <file> <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Zapper
{
    public class ZapperApi
    {
        public List<string> DeletedInvoices = new List<string>();

        public ZapperApi(string pFile, int pPort)
        {
            HttpListener _Listener = new HttpListener();
            _Listener.Prefixes.Add("http://127.0.0.1:" + pPort + "/");
            _Listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    Answer(_Listener.GetContext(), pFile);
                }
            })
            { IsBackground = true }.Start();
        }

        void Answer(HttpListenerContext pContext, string pFile)
        {
            HttpListenerRequest _Request = pContext.Request;
            string _Reference = _Request.QueryString["externalReference"];
            string _Body = string.Empty;
            try
            {
                JObject _Data = JObject.Parse(File.ReadAllText(pFile));
                //  /business/api/v1/merchants/{m}/sites/{s}/payments
                string[] _Path = _Request.Url.AbsolutePath.Split('/');
                bool _IsOurs = _Path.Length == 9 && _Path[5] == (string)_Data["merchantId"] && _Path[7] == (string)_Data["siteId"];
                pContext.Response.StatusCode = 404;
                if (_IsOurs && _Request.Headers["x-api-key"] != (string)_Data["apiKey"])
                {
                    pContext.Response.StatusCode = 401;
                }
                else if (_IsOurs && _Path[8] == "payments" && _Request.HttpMethod == "GET")
                {
                    pContext.Response.StatusCode = 200;
                    _Body = new JArray(_Data["payments"].Where(p => (string)p["invoiceExternalReference"] == _Reference)).ToString();
                }
                else if (_IsOurs && _Path[8] == "invoices" && _Request.HttpMethod == "DELETE")
                {
                    pContext.Response.StatusCode = 200;
                    lock (DeletedInvoices)
                    {
                        DeletedInvoices.Add(_Reference);
                    }
                    Console.WriteLine("Deleted invoice " + _Reference);
                }
            }
            catch (Exception _Ex)
            {
                pContext.Response.StatusCode = 500;
                _Body = _Ex.Message;
            }
            byte[] _Bytes = Encoding.UTF8.GetBytes(_Body);
            pContext.Response.OutputStream.Write(_Bytes, 0, _Bytes.Length);
            pContext.Response.Close();
        }

        public static void Main(string[] args)
        {
            new ZapperApi(args[0], int.Parse(args[1]));
            Console.WriteLine("Zapper API stand-in on http://127.0.0.1:" + args[1] + "/, serving " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
