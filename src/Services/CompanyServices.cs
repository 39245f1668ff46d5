/*
 * Sends company setting changes to the server and reads back its SMS settings. Each method opens
 * its own AuthorizedHttpClient, sends or fetches JSON at a path under
 * Constants.ServerRoot/company, parses the reply untyped, and copies its code field into a new
 * ServiceResponse. Both Update overloads PATCH /company, while UpdateWelcomeText PATCHes its own
 * path with a password. The methods share no state and need no call order.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using CalvaLio.Models;

namespace CalvaLio.Services
{
    class CompanyServices
    {
        public static async Task<ServiceResponse> Update<T>(string key, T value)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                using (var httpClient = new AuthorizedHttpClient())
                {
                    // Wraps the single key in a dictionary so the body is a one-property JSON
                    // object, e.g. key "x" with value 5 serializes to {"x":5}.
                    var keyValues = new Dictionary<string, T>();
                    keyValues.Add(key, value);
                    var content = new StringContent(JsonConvert.SerializeObject(keyValues), System.Text.Encoding.UTF8,
                        "application/json");
                    var response = await httpClient.MyPatchAsync(new Uri($"{Constants.ServerRoot}/company"), content);
                    // Only the code field of the reply is read; if it is absent or not a number,
                    // the int cast throws and the catch below handles it.
                    dynamic result = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                    serviceResponse.Code = (int)result.code;
                }
            }
            catch { }

            // Any exception from sending or parsing is swallowed, so the caller gets the response
            // with Code left as ServiceResponse constructs it.
            return serviceResponse;
        }

        /// <summary>
        /// The argument is serialized as given, so one object carrying several properties updates
        /// all of them in a single PATCH.
        /// </summary>
        public static async Task<ServiceResponse> Update(object dict)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                using (var httpClient = new AuthorizedHttpClient())
                {
                    var content = new StringContent(JsonConvert.SerializeObject(dict), System.Text.Encoding.UTF8,
                        "application/json");
                    var response = await httpClient.MyPatchAsync(new Uri($"{Constants.ServerRoot}/company"), content);
                    dynamic result = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                    serviceResponse.Code = (int)result.code;
                }
            }
            catch { }

            return serviceResponse;
        }

        public static async Task<ServiceResponse> UpdateWelcomeText(string welcomeText, string password)
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                using (var httpClient = new AuthorizedHttpClient())
                {
                    var content = new StringContent(JsonConvert.SerializeObject(new { welcomeText = welcomeText, password = password }), System.Text.Encoding.UTF8,
                        "application/json");
                    var response = await httpClient.PatchAsync(new Uri($"{Constants.ServerRoot}/company/welcomeText"), content);
                    dynamic result = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                    serviceResponse.Code = (int)result.code;
                }
            }
            catch { }

            return serviceResponse;
        }

        public static async Task<ServiceResponse> GetSmsSettings()
        {
            var serviceResponse = new ServiceResponse();
            try
            {
                using (var httpClient = new AuthorizedHttpClient())
                {
                    var response = await httpClient.GetAsync(new Uri($"{Constants.ServerRoot}/company/smsSettings"));
                    dynamic result = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                    serviceResponse.Code = (int)result.code;
                    // Fields are copied one after another, so a failure on a later field leaves
                    // the earlier ones already set on the returned response.
                    serviceResponse.Content.WelcomeText = (string)result.welcomeText;
                    serviceResponse.Content.CountryIsoCode = (string)result.countryIsoCode;
                    serviceResponse.Content.SmsBlackoutPeriod = (int)result.smsBlackoutPeriod;
                }
            }
            catch { }

            return serviceResponse;
        }
    }
}
