// Stand-in for the licence server, which can't be had here. It always refuses: every request,
// on the prefix given as the argument, is answered with days below zero and a purchase page
// for the account (acc) and product (cn) asked about.
using System;
using System.Net;
using System.Text;

namespace LicenceServer
{
    class Program
    {
        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0]);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string url = args[0] + "buy?acc=" + Uri.EscapeDataString(context.Request.QueryString["acc"]) +
                             "&cn=" + Uri.EscapeDataString(context.Request.QueryString["cn"]);
                byte[] body = Encoding.UTF8.GetBytes("{\"days\":\"-1\",\"url\":\"" + url + "\",\"trial\":\"0\"}");

                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
