/*
 * Wraps the server's rewards endpoints in static async calls that each open an
 * AuthorizedHttpClient, send one request under Constants.ServerRoot/rewards, and parse the JSON
 * reply dynamically. The reply's code is copied into a fresh ServiceResponse, which is returned to
 * the caller. Any exception is caught and discarded, so callers get a response holding only the
 * fields set before the failure. GetRewards also refills the shared App.Rewards collection.
 */
using Newtonsoft.Json;
using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using CalvaLio.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace CalvaLio.Services
{
    public class RewardServices
    {
        /// <summary>
        /// Posts a JSON body with the keys cost and description, then copies the reply's code and
        /// id into the response.
        /// </summary>
        public static async Task<ServiceResponse> AddReward(ulong cost, string description)
        {
            ServiceResponse serviceResponse = new ServiceResponse();
            try
            {
                using (var client = new AuthorizedHttpClient())
                {
                    var content = new StringContent(JsonConvert.SerializeObject(new
                    {
                        cost,
                        description
                    }), Encoding.UTF8, "application/json");
                    var httpRes = await client.PostAsync(new Uri($"{Constants.ServerRoot}/rewards"), content);
                    // The body is read by blocking on Result inside the async method, after
                    // PostAsync has been awaited.
                    var res = httpRes.Content.ReadAsStringAsync().Result;
                    dynamic jsonObject = JsonConvert.DeserializeObject(res);
                    serviceResponse.Code = jsonObject.code;
                    serviceResponse.Id = jsonObject.id;
                }
            }
            catch
            {

            }
            return serviceResponse;
        }

        public static async Task<ServiceResponse> GetRewards()
        {
            ServiceResponse serviceResponse = new ServiceResponse();
            try
            {
                using (var client = new AuthorizedHttpClient())
                {
                    var httpRes = await client.GetAsync(new Uri($"{Constants.ServerRoot}/rewards"));
                    var res = httpRes.Content.ReadAsStringAsync().Result;
                    dynamic jsonObject = JsonConvert.DeserializeObject(res);
                    serviceResponse.Code = jsonObject.code;
                    // Only code 0 replaces the list; any other code leaves App.Rewards untouched.
                    if (serviceResponse.Code == 0)
                    {
                        // The list is cleared before the loop, so an exception partway through the
                        // loop leaves only the rewards added so far.
                        App.Rewards.Clear();
                      
                        foreach (var reward in jsonObject.rewards)
                        {
                           RewardModel rewardModel = new RewardModel()
                            {
                                Id = reward.id,
                                Cost = reward.cost,
                                Description = reward.description,
                            };

                            App.Rewards.Add(rewardModel);
                        }
                    }
                }
            }
            catch
            {
            }
            return serviceResponse;
        }

        /// <summary>
        /// Sends a JSON object with one key through MyPatchAsync; for example, UpdateReward(7,
        /// "cost", 50) sends {"cost":50} to rewards/7.
        /// </summary>
        public static async Task<ServiceResponse> UpdateReward<T>(int rewardId, string property, T value)
        {
            ServiceResponse serviceResponse = new ServiceResponse();
            try
            {
                using (var client = new AuthorizedHttpClient())
                {
                    // A dictionary keyed by the property argument lets the JSON key be chosen at
                    // run time, which a fixed anonymous type would not allow.
                    var obj = new Dictionary<string,T>();
                    obj.Add(property, value);
                    var content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
                    var httpRes = await client.MyPatchAsync(
                        new Uri($"{Constants.ServerRoot}/rewards/{rewardId}"),
                        content
                    );
                    var res = httpRes.Content.ReadAsStringAsync().Result;
                    dynamic jsonObject = JsonConvert.DeserializeObject(res);
                    serviceResponse.Code = jsonObject.code;
                }
            }
            catch
            {

            }
            return serviceResponse;
        }

        /// <summary>
        /// Sends DELETE to rewards/{rewardId} and returns only the reply's code; App.Rewards is not
        /// changed here.
        /// </summary>
        public static async Task<ServiceResponse> DeleteReward(int rewardId)
        {

            ServiceResponse serviceResponse = new ServiceResponse();
            try
            {
                using (var client = new AuthorizedHttpClient())
                {
                    var httpRes = await client.DeleteAsync(new Uri($"{Constants.ServerRoot}/rewards/{rewardId}"));
                    var res = httpRes.Content.ReadAsStringAsync().Result;
                    dynamic jsonObject = JsonConvert.DeserializeObject(res);
                    serviceResponse.Code = jsonObject.code;
                }
            }
            catch
            {

            }
            return serviceResponse;
        }
    }
}
