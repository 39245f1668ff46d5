/*
 * Builds a PATCH request with the given content and sends it with the client's default headers,
 * such as the Bearer token of AuthorizedHttpClient.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace CalvaLio.Extensions
{
    public static class HttpClientExtension
    {
        public static Task<HttpResponseMessage> MyPatchAsync(this HttpClient client, Uri uri, HttpContent content)
        {
            return client.SendAsync(new HttpRequestMessage(new HttpMethod("PATCH"), uri) { Content = content });
        }
    }
}
