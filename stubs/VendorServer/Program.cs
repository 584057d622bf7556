// Stand-in for the maker's web servers (update repository, partners page, licence service).
using System;
using System.IO;
using System.Net;

namespace VendorServer
{
    /// <summary>
    /// VendorServer &lt;folder&gt; &lt;port&gt;: on 127.0.0.1 only, GET serves the file of that name from the
    /// folder (the query is ignored), a missing file is 404, and every POST, the licence check, is refused with 403.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: VendorServer <folder> <port>");
                return 1;
            }

            var folder = Path.GetFullPath(args[0]);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{int.Parse(args[1])}/");
            listener.Start();
            Console.WriteLine($"[vendor] serving '{folder}' on http://127.0.0.1:{args[1]}/");
            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                var response = context.Response;
                var file = Path.Combine(folder, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/'));
                var body = string.Empty;
                if (request.HttpMethod == "POST")
                {
                    body = new StreamReader(request.InputStream).ReadToEnd();
                    response.StatusCode = 403;
                }
                else if (request.HttpMethod == "GET" && File.Exists(file))
                {
                    var bytes = File.ReadAllBytes(file);
                    response.ContentLength64 = bytes.Length;
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    response.StatusCode = 404;
                }

                Console.WriteLine($"[vendor] {request.HttpMethod} {request.Url.PathAndQuery} {response.StatusCode} {body}".TrimEnd());
                response.Close();
            }
        }
    }
}
