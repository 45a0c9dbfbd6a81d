/*
 * Builds HttpWebRequests for GET and JSON POST calls and returns each response body as a UTF-8
 * string. CreateRequest is the shared start of every call: it appends escaped query parameters to
 * the URL and copies any headers. DownloadProduto and SimpleDownload both go through Download.
 * Download streams the response to a temporary path and turns byte counts into whole percents. The
 * two differ only in which status handler they call and the text they report.
 */
using Installer.Events;
using Installer.Model;
using Installer.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Installer.Classes
{
    /// <summary>
    /// HTTP calls of the installer. A failed call throws the WebException of HttpWebRequest, so
    /// callers read the status and the body from its Response. The awaits don't come back to the
    /// caller's thread, so a window may wait on a result without blocking itself.
    /// </summary>
    public class Requests
    {
        /// <summary>
        /// Synchronous, so it blocks the calling thread until the whole body is read; it is the
        /// only GET here that can send headers.
        /// </summary>
        public static String Get(String url, Dictionary<String, String> parameters, Dictionary<String, String> headers = null)
        {
            using (var response = CreateRequest("GET", url, parameters, headers).GetResponse())
                return ReadBody(response);
        }

        public static async Task<String> GetAsync(String url, Dictionary<String, String> parameters)
        {
            using (var response = await CreateRequest("GET", url, parameters, null).GetResponseAsync().ConfigureAwait(false))
                return ReadBody(response);
        }

        public static async Task<String> PostAsync(String url, String json, Dictionary<String, String> headers = null)
        {
            var request = CreateRequest("POST", url, null, headers);
            // ContentType has to be set before the request stream is opened, because
            // HttpWebRequest rejects header changes after that.
            request.ContentType = "application/json";

            var body = Encoding.UTF8.GetBytes(json);
            // The body is written and its stream closed before the response is asked for, and
            // asking for the response is what sends the request.
            using (var stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                await stream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);

            using (var response = await request.GetResponseAsync().ConfigureAwait(false))
                return ReadBody(response);
        }

        public static Task DownloadProduto(Produto produto, String linha, String fullPath, ProductDownloadHandler onDownload)
        {
            // Each percent becomes a BAIXANDO status with text such as "40% Baixando", and exePath
            // is null while the download runs.
            return Download(produto.UrlDownload, fullPath, percent => onDownload(STATUS.BAIXANDO, $"{percent}% Baixando", produto, linha, null));
        }

        public static Task SimpleDownload(String url, String fullPath, String name, DatabaseStatusHandler onStatus)
        {
            return Download(url, fullPath, percent => onStatus(STATUS_DB.BAIXANDO, $"{percent}% Baixando {name}", percent));
        }

        private static HttpWebRequest CreateRequest(String method, String url, Dictionary<String, String> parameters, Dictionary<String, String> headers)
        {
            // Each key and value is percent-escaped and a null value becomes empty, so a crm of "a
            // b" gives "?crm=a%20b".
            if (parameters != null && parameters.Count > 0)
                url += "?" + String.Join("&", parameters.Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value ?? "")}"));

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;

            if (headers != null)
                foreach (var header in headers)
                    request.Headers[header.Key] = header.Value;

            return request;
        }

        public static String ReadBody(WebResponse response)
        {
            // Decodes as UTF-8 whatever charset the response declares; it is public so callers can
            // read the body of a WebException's Response.
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Downloads into the temporary name first, so an interrupted download never leaves a file
        /// under the final name.
        /// </summary>
        private static async Task Download(String url, String fullPath, Action<int> onProgress)
        {
            var tempPath = Utils.SetTempFile(fullPath);

            using (var response = await CreateRequest("GET", url, null, null).GetResponseAsync().ConfigureAwait(false))
            using (var input = response.GetResponseStream())
            using (var output = File.Create(tempPath))
            {
                var buffer = new byte[81920];
                // ContentLength is -1 when the server sends none, so percent stays 0 and
                // onProgress fires just once.
                long total = response.ContentLength, received = 0;
                int read, lastPercent = -1;

                while ((read = await input.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                {
                    await output.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                    received += read;

                    // Example: with a total of 200,000 and 81,920 bytes received, 8,192,000 /
                    // 200,000 gives 40; the sum is done in long, so large files don't overflow
                    // before the division.
                    var percent = total > 0 ? (int)(received * 100 / total) : 0;
                    // Reports only when the whole percent changes, and the assignment inside the
                    // call keeps lastPercent in step.
                    if (percent != lastPercent) onProgress(lastPercent = percent);
                }
            }

            // Any file already at the final path is deleted before the temporary file is handed to
            // Utils.RemoveTempFile.
            if (File.Exists(fullPath)) File.Delete(fullPath);
            Utils.RemoveTempFile(tempPath);
        }
    }
}
