/*
 * Runs a small HTTP server for tests on a loopback port chosen at construction, answering on a
 * background loop until it is disposed. Put stores content under a path and returns its url. The
 * loop answers from Files and counts each path in Requests. Both dictionaries are locked because
 * the loop and the test thread use them at the same time. Zip builds archive bytes in memory for
 * content that is meant to be unzipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MovieMaker.ElementsManager.Tests
{
    /// <summary>
    /// Serves Files on a free 127.0.0.1 port and counts the requests for each path; anything else
    /// is a 404. After Dispose its urls refuse connections, as a server that is gone.
    /// </summary>
    public sealed class FileServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_root;
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly Dictionary<string, int> Requests = new Dictionary<string, int>();

        public FileServer()
        {
            // Port 0 lets the OS pick a free port. The probe is stopped so that HttpListener can
            // bind to that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            m_root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            m_listener.Prefixes.Add(m_root);
            m_listener.Start();
            // Serve runs on the thread pool and is not awaited. It ends when Close makes
            // GetContextAsync throw.
            Task.Run(Serve);
        }

        public string Put(string path, string text)
        {
            return Put(path, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Putting the same path again replaces its body. Serve trims the leading slash from
        /// requests, so a path stored with one is never matched.
        /// </summary>
        public string Put(string path, byte[] body)
        {
            lock (Files)
                Files[path] = body;
            return m_root + path;
        }

        public int RequestsFor(string path)
        {
            lock (Requests)
                return Requests.TryGetValue(path, out var count) ? count : 0;
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await m_listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // Requests are keyed by the url path without its leading slash, so ".../a.json"
                // counts under "a.json"; the query string is left out.
                var path = context.Request.Url.AbsolutePath.TrimStart('/');
                // RequestsFor takes the same lock again, which a Monitor allows on the thread that
                // already holds it.
                lock (Requests)
                    Requests[path] = RequestsFor(path) + 1;
                byte[] body;
                lock (Files)
                    Files.TryGetValue(path, out body);
                // An unknown path answers 404 with no body. A known one keeps the default 200.
                if (body == null)
                    context.Response.StatusCode = 404;
                else
                    context.Response.OutputStream.Write(body, 0, body.Length);
                // Close sends the response. Only then does the loop wait for the next request, so
                // requests are served one at a time.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        /// <summary>
        /// A zip archive of name, content pairs.
        /// </summary>
        public static byte[] Zip(params string[] entries)
        {
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    // Entries alternate name and content, so an odd count makes entries[i + 1]
                    // throw IndexOutOfRangeException.
                    for (var i = 0; i < entries.Length; i += 2)
                        using (var writer = new StreamWriter(archive.CreateEntry(entries[i]).Open()))
                            writer.Write(entries[i + 1]);
                }
                // The archive is disposed first because the zip's central directory is written on
                // dispose. ToArray still works on the closed MemoryStream.
                return stream.ToArray();
            }
        }
    }
}
