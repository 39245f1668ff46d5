/*
 * Sends an SMS request: posts a message and password as JSON to the server's sms endpoint, then
 * copies the code field of the JSON reply into a ServiceResponse.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;

using CalvaLio.CustomClasses;
using CalvaLio.Models;

namespace CalvaLio.Services
{
    public class SmsServices
    {
        public static async Task<ServiceResponse> SendMessage(string message, string password)
        {
            var response = new ServiceResponse();
            // Any exception is swallowed, whether it comes from the request, from parsing the body
            // or from a missing code field, and the response is then returned with Code left as
            // constructed.
            try
            {
                using var authorizedHttpClient = new AuthorizedHttpClient();
                HttpContent requestContent = new StringContent(JsonConvert.SerializeObject(new
                {
                    Message = message,
                    Password = password
                }), Encoding.UTF8, "application/json");
                var url = $"{Constants.ServerRoot}/sms";

                var result = await authorizedHttpClient.PostAsync(new System.Uri(url), requestContent);
                dynamic resultContent = JsonConvert.DeserializeObject(result.Content.ReadAsStringAsync().Result);
                response.Code = resultContent.code;
            }
            catch
            {
            }
            return response;
        }
    }
}
