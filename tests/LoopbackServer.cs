/*
 * Serves files from a folder over HTTP on a free loopback port and records POST bodies, so tests
 * can stand in for a remote web server. The constructor creates the folder, picks a port, starts
 * the listener and launches a background loop that answers one request at a time. GET requests are
 * served from disk, and POST requests get the settable PostStatus and PostBody while their text is
 * queued in Posts. Dispose closes the listener; the loop then ends, either because the pending
 * wait throws or because IsListening turns false.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>
    /// Serves a folder on 127.0.0.1 over GET; a POST gets <see cref="PostStatus"/> and <see cref="PostBody"/>, and its body is kept.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LoopbackServer(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
            Url = $"http://127.0.0.1:{FreePort()}";
            // HttpListener prefixes must end with a slash, but Url keeps none so callers can
            // append paths such as "/license".
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            // Fire-and-forget: the loop runs on the thread pool, and each response is closed
            // before the next context is awaited, so requests are handled strictly in turn.
            Task.Run(Serve);
        }

        public string Folder { get; }

        public string Url { get; }

        /// <summary>
        /// Every POST is answered 403 Forbidden until a test sets another status.
        /// </summary>
        public HttpStatusCode PostStatus { get; set; } = HttpStatusCode.Forbidden;

        public string PostBody { get; set; } = "";

        public ConcurrentQueue<string> Posts { get; } = new ConcurrentQueue<string>();

        public static int FreePort()
        {
            // Port 0 lets the OS choose an unused port; the port is read back and the listener
            // stopped so HttpListener can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                // Maps the URL path under Folder, e.g. "/Updater_1_0_0_0.zip" to
                // Folder/Updater_1_0_0_0.zip; the slash is trimmed because Path.Combine would
                // otherwise return the rooted second path alone.
                var file = Path.Combine(Folder, context.Request.Url.AbsolutePath.TrimStart('/'));
                byte[] body = null;
                // POST is checked first, so a POST to the path of an existing file still gets
                // PostStatus and PostBody.
                if (context.Request.HttpMethod == "POST")
                {
                    Posts.Enqueue(new StreamReader(context.Request.InputStream).ReadToEnd());
                    context.Response.StatusCode = (int)PostStatus;
                    body = Encoding.UTF8.GetBytes(PostBody);
                }
                else if (File.Exists(file))
                {
                    body = File.ReadAllBytes(file);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }

                // Only the 404 case leaves body null; file responses keep the default status 200.
                if (body != null)
                {
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }

                // Closing sends the response; without it the client would keep waiting.
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
