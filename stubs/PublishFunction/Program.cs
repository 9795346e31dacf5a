// Stand-in for AWS Lambda running the publish function, which can't be had here. It answers the Lambda
// Invoke call and publishes the message to each endpoint that endpoints.txt registers for the env and sn,
// by printing a line per endpoint.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PublishFunction
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : "http://localhost:9001/";
            Start(url);
            Console.WriteLine("Listening on {0}", url);
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start(string url)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() => { while (true) Answer(listener.GetContext()); }) { IsBackground = true }.Start();
        }

        private static void Answer(HttpListenerContext context)
        {
            // Any function name is accepted and no request signature is checked, unlike AWS
            // Lambda, which rejects unsigned calls and answers an unknown function with 404.
            if (context.Request.HttpMethod != "POST" || !Regex.IsMatch(context.Request.Url.AbsolutePath, "^/2015-03-31/functions/[^/]+/invocations$"))
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                // The X-Amz-Invocation-Type header is ignored and every call gets a synchronous
                // reply, unlike Lambda's Event type, which answers 202 with no payload.
                var reply = Encoding.UTF8.GetBytes(Publish(JObject.Parse(reader.ReadToEnd())));
                context.Response.ContentType = "application/json";
                context.Response.Close(reply, false);
            }
        }

        private static string Publish(JObject payload)
        {
            string env = (string)payload["env"], sn = (string)payload["sn"], message = (string)payload["message"], error = null;
            var endpoints = new string[0];
            if (env != "staging" && env != "production")
                error = "Unknown env '" + env + "'.";
            else if (string.IsNullOrEmpty(sn))
                error = "No sn given.";
            else
                endpoints = File.ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "endpoints.txt"))
                    .Select(line => line.Split(' ')).Where(f => f.Length == 3 && f[0] == env && f[1] == sn).Select(f => f[2]).ToArray();
            foreach (var endpoint in endpoints)
                Console.WriteLine("Published to {0} ({1} {2}): {3}", endpoint, env, sn, message);
            return JsonConvert.SerializeObject(new { env, sn, message, success = error == null, error, endpoint_count = endpoints.Length });
        }
    }
}
