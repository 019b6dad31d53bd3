/*
 * Message handler that inflates gzip-encoded request bodies before later handlers and controllers
 * read them. SendAsync checks the content encoding. When it lists gzip, SendAsync swaps in a new
 * body built by DecompressRequestContent, which buffers the whole decompressed body in memory,
 * copies the original content headers onto it and corrects them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace JalneNia.CustomerBookingAPI.Filters
{
    public class CompressedRequestHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.Content.Headers.ContentEncoding != null
                && request.Content.Headers.ContentEncoding.Contains("gzip"))
            {
                request.Content = DecompressRequestContent(request);
            }

            return base.SendAsync(request, cancellationToken);
        }

        private HttpContent DecompressRequestContent(HttpRequestMessage request)
        {
            MemoryStream outputStream = new MemoryStream();

            // Wait blocks until the body is fully inflated, so the returned content is complete; a
            // body that is not valid gzip makes the wait throw.
            request.Content.ReadAsStreamAsync().ContinueWith(t =>
            {
                using (var decompressionStream = new GZipStream(t.Result, CompressionMode.Decompress))
                {
                    decompressionStream.CopyTo(outputStream);
                }

                // Rewinds so that readers start at the first decompressed byte.
                outputStream.Seek(0, SeekOrigin.Begin);
            }).Wait();

            HttpContent httpContent = request.Content;

            var result = new StreamContent(outputStream);

            foreach (KeyValuePair<string, IEnumerable<string>> header in httpContent.Headers)
            {
                result.Headers.Add(header.Key, header.Value);
            }

            // The copied headers describe the compressed body: drop the gzip encoding and give the decompressed length.
            result.Headers.ContentEncoding.Remove("gzip");
            result.Headers.ContentLength = outputStream.Length;

            return result;
        }
    }
}
