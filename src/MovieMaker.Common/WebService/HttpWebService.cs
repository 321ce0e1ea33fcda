/*
 * Sends GET requests through one HttpClient shared by all instances and turns each into a string
 * body or a saved file. The client's own timeout is off, so RequestAsync bounds each call with its
 * own cancellation source, and DownloadAsync runs until it finishes or the caller's token cancels.
 * Every exception, including one raised for an error status, is caught, logged as a warning and
 * answered with "" or false.
 */
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace MovieMaker.Common.WebService
{
    /// <summary>
    /// Plain HTTP GETs. No call faults: a failure is logged and answered with "" or false.
    /// </summary>
    public class HttpWebService : IWebService
    {
        /// <summary>
        /// Static, so every instance reuses the same connections. With an infinite Timeout, the
        /// only limits are the per-call tokens.
        /// </summary>
        private static readonly HttpClient m_client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private ILog m_logger;

        public HttpWebService(ILog in_logger)
        {
            m_logger = in_logger;
        }

        /// <summary>
        /// The body, or "" when the request fails or takes longer than timeout milliseconds.
        /// </summary>
        public async Task<string> RequestAsync(string url, int timeout)
        {
            try
            {
                // The source cancels after timeout milliseconds, and that limit covers both the
                // headers and reading the body.
                using (var cts = new CancellationTokenSource(timeout))
                using (var response = await m_client.GetAsync(url, cts.Token).ConfigureAwait(false))
                {
                    // A non-success status throws here and reaches the catch, so a 404 answers ""
                    // just like a network error.
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                m_logger.Log(LogType.Warning, "Request [" + url + "] failed.", ex);
                return string.Empty;
            }
        }

        public Task<bool> RequestDownLoadAsync(string url, string file)
        {
            return DownloadAsync(url, file, null, null, CancellationToken.None);
        }

        public async Task<bool> DownloadAsync(string url, string file, Action<int, int> progress, object userState, CancellationToken token)
        {
            try
            {
                // ResponseHeadersRead returns once the headers arrive, so the body streams to disk
                // instead of being buffered whole in memory.
                using (var response = await m_client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    // The total is -1 when the server sends no Content-Length.
                    var total = (int)(response.Content.Headers.ContentLength ?? -1);
                    using (var input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (var output = File.Create(file))
                    {
                        var buffer = new byte[81920];
                        int read, received = 0;
                        // Each read takes at most 81920 bytes, so a 200000-byte body reports
                        // progress at least three times, the last time with received at 200000.
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            received += read;
                            progress?.Invoke(received, total);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Cancellation also lands here, so a cancelled download returns false instead of
                // throwing.
                m_logger.Log(LogType.Warning, "Download [" + url + "] failed.", ex);
                return false;
            }
        }
    }
}
