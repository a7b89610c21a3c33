/*
 * Runs an HttpListener on a free loopback port and answers each request from a background task
 * until it is disposed. A request path, with its leading slash removed, is looked up in the
 * caller's dictionary; a hit sends those bytes and a miss sends a 404. The dictionary is held by
 * reference, so entries added after construction are served too.
 */
namespace CytaRa.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;

    // Serves the given files on 127.0.0.1 and answers 404 for any other path.
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Keys are URL paths without the leading slash, for example "update.zip"; the dictionary
        /// is not copied.
        /// </summary>
        private readonly Dictionary<string, byte[]> files;

        public LocalServer(Dictionary<string, byte[]> files)
        {
            this.files = files;
            // Binding to port 0 makes the OS pick a free port; the probe is stopped so the
            // HttpListener prefix can take that same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            this.Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            this.listener.Prefixes.Add(this.Url);
            this.listener.Start();
            // Serve runs on a thread-pool task, so the constructor returns as soon as the listener
            // has started.
            Task.Run(() => this.Serve());
        }

        public string Url { get; }

        private void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives; once Dispose closes the listener
                    // it throws, and the catch ends the loop.
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                byte[] body;
                if (this.files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out body))
                {
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                // Close sends the response: status 200 with the file's bytes, or 404 with an empty
                // body.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            this.listener.Close();
        }
    }
}
