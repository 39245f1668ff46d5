using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;

namespace CalvaLio.CustomClasses
{
    /// <summary>
    /// An HttpClient that sends the stored access token as a Bearer token.
    /// </summary>
    public class AuthorizedHttpClient : HttpClient
    {
        public AuthorizedHttpClient()
        {
            if (Application.Current.Properties.TryGetValue("AccessToken", out var token) && token != null)
                DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)token);
        }
    }
}
