// Stand-in for Payhip's licence server, for running System Optimizer where Payhip can't be reached.
// A small HTTP server on 127.0.0.1 that answers every licence check as Payhip answers a key it
// doesn't know: 200 with an empty body. It knows no keys, so it always refuses.
// Start: mono PayhipStub.exe [port]   (default 8790), then PAYHIP_API_URL=http://127.0.0.1:8790
using System;
using System.Net;

namespace PayhipStub
{
    static class Program
    {
        static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "8790";
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            Console.WriteLine("Payhip stand-in on http://127.0.0.1:" + port + " (refuses every key)");
            while (true)
            {
                HttpListenerContext call = server.GetContext();
                Console.WriteLine(call.Request.HttpMethod + " " + call.Request.Url.PathAndQuery);
                call.Response.StatusCode = 200;
                call.Response.Close();
            }
        }
    }
}
