/*
 * Wraps the server's subusers endpoint for creating a subuser, listing them a page at a time,
 * updating one property and deleting one. Each method opens its own AuthorizedHttpClient and sends
 * one request. It then parses the reply as untyped JSON and copies its code field into a fresh
 * ServiceResponse; only the listing also fills Content. Every failure is swallowed, so callers
 * learn the outcome only from Code. The methods share no state and need no call order.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;

using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using CalvaLio.Models;
using System;

namespace CalvaLio.Services
{
    public class SubuserServices
    {
        public static async Task<ServiceResponse> AddSubuser(string username, string name, string password)
        {
            var response = new ServiceResponse();
            try
            {
                using var authorizedHttpClient = new AuthorizedHttpClient();

                HttpContent requestContent = new StringContent(JsonConvert.SerializeObject(new
                {
                    Username = username,
                    Name = name,
                    Password = password
                }), Encoding.UTF8, "application/json");
                var url = $"{Constants.ServerRoot}/subusers";

                var result = await authorizedHttpClient.PostAsync(new System.Uri(url), requestContent);
                dynamic resultContent = JsonConvert.DeserializeObject(result.Content.ReadAsStringAsync().Result);
                response.Code = resultContent.code;
            }
            catch
            {
            }
            return response;
        }

        public static async Task<ServiceResponse> GetSubusers(int page)
        {
            var response = new ServiceResponse();
            try
            {
                using var authorizedHttpClient = new AuthorizedHttpClient();             

                // Page goes into the query string unchecked, so for example page 2 requests
                // .../subusers?page=2.
                var url = $"{Constants.ServerRoot}/subusers?page={page}";

                var result = await authorizedHttpClient.GetAsync(new Uri(url));
                dynamic resultContent = JsonConvert.DeserializeObject(result.Content.ReadAsStringAsync().Result);
                response.Code = resultContent.code;

                // Code 0 counts as success. On any other code the subusers array is never read and
                // Content stays unset.
                if (response.Code == 0)
                {
                    var subusers = new List<SubuserModel>();
                    // Each element of the reply's subusers array is mapped field by field, with
                    // dynamic binding converting id, name and username at run time. If any element
                    // fails to convert, the exception is swallowed and the whole list is dropped,
                    // leaving Code at 0 with Content unset.
                    foreach (var subuser in resultContent.subusers)
                    {
                        var subuserModel = new SubuserModel
                        {
                            Id = subuser.id,
                            Name = subuser.name,
                            Username = subuser.username
                        };
                        subusers.Add(subuserModel);
                    }
                    response.Content = subusers;
                }
            }
            catch
            {
            }
            return response;
        }

        public static async Task<ServiceResponse> UpdateSubuser<T>(int userId, string property, T value)
        {
            var response = new ServiceResponse();
            try
            {
                using var authorizedHttpClient = new AuthorizedHttpClient();

                // The body is a one-entry object keyed by the caller's property string verbatim.
                // For example, UpdateSubuser(5, "name", "x") sends {"name":"x"} to .../subusers/5.
                var dict = new Dictionary<string, T>();
                dict.Add(property, value);
                
                HttpContent requestContent = new StringContent(JsonConvert.SerializeObject(dict), Encoding.UTF8, "application/json");
                var url = $"{Constants.ServerRoot}/subusers/{userId}";

                var result = await authorizedHttpClient.MyPatchAsync(new Uri(url), requestContent);
                dynamic resultContent = JsonConvert.DeserializeObject(result.Content.ReadAsStringAsync().Result);
                response.Code = resultContent.code;
            }
            catch
            {
            }
            return response;
        }

        public static async Task<ServiceResponse> DeleteSubuser(int userId)
        {
            var response = new ServiceResponse();
            try
            {
                using var authorizedHttpClient = new AuthorizedHttpClient();
                var url = $"{Constants.ServerRoot}/subusers/{userId}";

                // The DELETE carries no body, but the reply body is still parsed for its code.
                var result = await authorizedHttpClient.DeleteAsync(new Uri(url));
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
