using System;
using System.Threading;
using System.Threading.Tasks;

namespace MovieMaker.Common.WebService
{
    public interface IWebService
    {
        /// <summary>
        /// Saves the body of url to file, calling progress with the bytes read so far and the
        /// length the server gave (-1 when it gave none). False on failure or cancel.
        /// </summary>
        Task<bool> DownloadAsync(string url, string file, Action<int, int> progress, object userState, CancellationToken token);
    }
}
