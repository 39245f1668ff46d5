/*
 * Wraps the in-app billing plugin and a backend subscription endpoint to read the subscription
 * product from the store and to buy it. MakeInAppPurchase first resends any purchase token left in
 * application properties by an earlier failed upload. Otherwise it asks the server whether the
 * subscription is active, and opens the store purchase flow only when it is not. A new token is
 * finalized with the store and posted to the server; if that upload fails, the token is kept in
 * properties so a later call can resend it. Both store-facing methods call DisconnectAsync in a
 * finally block, even when connecting failed or was never tried.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using CalvaLio.CustomClasses;
using CalvaLio.Models;
using Xamarin.Forms;

namespace CalvaLio.Services
{
    public class BillingServices
    {
        /// <summary>
        /// Content gets the whole InAppBillingProduct for "completeplan_01" with Code OK. A failed
        /// connection, a missing product or any exception gives InternalServerError with a
        /// CustomMessage instead.
        /// </summary>
        public static async Task<ServiceResponse> GetLocalizedPrice()
        {
            ServiceResponse response = new ServiceResponse();

            InAppBillingProduct purchasedProduct = null;
            try
            {
                var connected = await CrossInAppBilling.Current.ConnectAsync();
                if (connected)
                {
                    var productId = "completeplan_01";

                    //get the information about the purchased product
                    purchasedProduct = (await CrossInAppBilling.Current.GetProductInfoAsync(ItemType.Subscription, new string[] { productId })).FirstOrDefault();

                    // FirstOrDefault yields null when the store returns no product for the
                    // requested ID, so that case is reported as an error rather than throwing.
                    if (purchasedProduct != null)
                    {
                        response.Content = purchasedProduct;
                        response.Code = (int)ResponseStatus.OK;
                    }
                    else
                    {
                        response.CustomMessage = $"Could not get information of product ID '{productId}'";
                        response.Code = (int)ResponseStatus.InternalServerError;
                    }
                }
                else
                {
                    response.CustomMessage = "Unable to connect to the store. Please try again later.";
                    response.Code = (int)ResponseStatus.InternalServerError;
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // Replaces the response object entirely, so anything set before the exception is
                // discarded in favour of the mapped store message.
                response = HandlePurchaseException(purchaseEx);
            }
            catch (Exception ex)
            {
                response.CustomMessage = ex.Message;
                response.Code = (int)ResponseStatus.InternalServerError;
            }
            finally
            {
                //disconnect store
                await CrossInAppBilling.Current.DisconnectAsync();
            }
            return response;
        }

        /// <summary>
        /// Returns OK when the subscription ends up active on the server. It returns early with the
        /// server's code when the pending-token retry runs or validation is not OK, and returns
        /// InternalServerError for store failures.
        /// </summary>
        public static async Task<ServiceResponse> MakeInAppPurchase()
        {
            ServiceResponse response = new ServiceResponse();

            InAppBillingPurchase purchase = null;

            try
            {
                //first validate if we got a pending purchase token in device if yes then resend it.
                if (Application.Current.Properties.ContainsKey("PurchaseToken") && (string)Application.Current.Properties["PurchaseToken"] != null)
                {
                    // A pending token takes priority. Only the upload-and-validate result is
                    // returned, and no new store purchase is attempted in this call even if the
                    // upload fails again. The null check is needed because a successful upload
                    // sets the key to null instead of removing it.
                    response.Code = await UploadAndValidatePurchaseToken((string)Application.Current.Properties["PurchaseToken"]);
                }
                else
                {
                    //second validate if we got a purchase token in api if yes then dont proceed further
                    ServiceResponse validateTokenResponse = await ValidateSubscription();

                    // Any non-OK code from the server is passed on unchanged, and the store is
                    // never contacted in that case.
                    if (validateTokenResponse.Code == (int)ResponseStatus.OK)
                    {
                        // Content is the deserialized server body, and isActive is read
                        // dynamically. If it is absent or not a boolean, the cast throws and the
                        // general catch reports InternalServerError.
                        if (!(bool)((dynamic)validateTokenResponse.Content).isActive)
                        {
                            var connected = await CrossInAppBilling.Current.ConnectAsync();
                            if (connected)
                            {
                                var productId = "completeplan_01";
                                //try to purchase item
                                purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, ItemType.Subscription);
                                // A null purchase means the store returned no transaction, so
                                // nothing is finalized or uploaded.
                                if (purchase != null)
                                {
                                    // The purchase is finalized with the store between two 400 ms
                                    // pauses, and only then is its token sent to the server.
                                    await Task.Delay(TimeSpan.FromMilliseconds(400));
                                    //Consume Purchased Products
                                    await CrossInAppBilling.Current.FinalizePurchaseAsync(purchase.PurchaseToken);
                                    await Task.Delay(TimeSpan.FromMilliseconds(400));
                                    response.Code = await UploadAndValidatePurchaseToken(purchase.PurchaseToken);
                                }
                                else
                                {
                                    response.CustomMessage = "Could not complete the transaction.";
                                    response.Code = (int)ResponseStatus.InternalServerError;
                                }
                            }
                            else
                            {
                                response.CustomMessage = "Unable to connect to the store. Please try again later.";
                                response.Code = (int)ResponseStatus.InternalServerError;
                            }
                        }
                        else
                        {
                            // An already active subscription counts as success without any
                            // purchase.
                            response.Code = (int)ResponseStatus.OK;
                        }
                    }
                    else
                    {
                        response.Code = validateTokenResponse.Code;
                    }
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                response = HandlePurchaseException(purchaseEx);
            }
            catch (Exception ex)
            {
                response.CustomMessage = ex.Message;
                response.Code = (int)ResponseStatus.InternalServerError;
            }
            finally
            {
                //disconnect store
                await CrossInAppBilling.Current.DisconnectAsync();
            }

            return response;
        }

        //This funcitons uploads the purchase token and validates the subscription form api.
        private static async Task<int> UploadAndValidatePurchaseToken(string purchaseToken)
        {
            //get respone form uploading the purchase token
            ServiceResponse uploadPurchaseTokenResponse = await UploadPurchaseToken(purchaseToken);

            // After a successful upload, the stored token is cleared and the server is asked
            // again, so the returned code reflects the subscription state and not the upload.
            // After a failed upload, the token is stored. For example, if the upload returns a
            // non-OK code, the token is saved and the next MakeInAppPurchase call takes the
            // pending-token branch.
            if (uploadPurchaseTokenResponse.Code == (int)ResponseStatus.OK)
            {
                //delete purchase tokoen from local device
                Application.Current.Properties["PurchaseToken"] = null;
                // Persisting the properties makes the cleared or saved token survive an app
                // restart, not just the current session.
                await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                //call the validate api to check progress
                return (await ValidateSubscription()).Code;
            }
            else
            {
                //save the purchase token into device
                Application.Current.Properties["PurchaseToken"] = purchaseToken;
                await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                return uploadPurchaseTokenResponse.Code;
            }
        }

        /// <summary>
        /// Posts the token as JSON with deviceType "Android" and applyTrial false to the server's
        /// subscription endpoint. Code is copied from the body's code field, not from the HTTP
        /// status. Any exception is swallowed, and the response is returned with Code at its
        /// initial value.
        /// </summary>
        private static async Task<ServiceResponse> UploadPurchaseToken(string purchaseToken)
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                using (AuthorizedHttpClient client = new AuthorizedHttpClient())
                {
                    var body = new { purchaseToken, deviceType = "Android", applyTrial = false };
                    var requestObject = JsonConvert.SerializeObject(body);
                    var contentPostData = new StringContent(requestObject, Encoding.UTF8, "application/json");
                    HttpResponseMessage rawResponse = await client.PostAsync(new Uri($"{Constants.ServerRoot}/subscription"), contentPostData);

                    // The body read is not awaited; .Result on the next line waits for it
                    // synchronously.
                    var result = rawResponse.Content.ReadAsStringAsync();
                    dynamic deserializeResponse = JsonConvert.DeserializeObject(result.Result);
                    response.Code = deserializeResponse.code;
                }
            }
            catch { }
            return response;
        }

        /// <summary>
        /// Uses a GET on the same endpoint that UploadPurchaseToken posts to. Content is filled
        /// with the whole deserialized body only when its code is OK, which is why
        /// MakeInAppPurchase reads isActive only on that path.
        /// </summary>
        public static async Task<ServiceResponse> ValidateSubscription()
        {
            ServiceResponse response = new ServiceResponse();
            try
            {
                using (AuthorizedHttpClient client = new AuthorizedHttpClient())
                {
                    HttpResponseMessage rawResponse = await client.GetAsync(new Uri($"{Constants.ServerRoot}/subscription"));

                    var result = rawResponse.Content.ReadAsStringAsync();
                    dynamic deserializeResponse = JsonConvert.DeserializeObject(result.Result);
                    response.Code = deserializeResponse.code;
                    if (response.Code == (int)ResponseStatus.OK)
                    {
                        response.Content = deserializeResponse;
                    }
                }
            }
            catch { }
            // If the request or parsing threw, the response is returned with Code never set by
            // this method.
            return response;
        }
        /// <summary>
        /// Both callers pass an InAppBillingPurchaseException; any other exception type would make
        /// the as-cast yield null and the switch throw. The message depends on the PurchaseError,
        /// but Code is always InternalServerError.
        /// </summary>
        private static ServiceResponse HandlePurchaseException(Exception purchaseEx)
        {
            ServiceResponse response = new ServiceResponse();

            switch ((purchaseEx as InAppBillingPurchaseException).PurchaseError)
            {
                case PurchaseError.AppStoreUnavailable:
                    response.CustomMessage = "Currently the app store seems to be unavailble. Try again later.";
                    break;
                case PurchaseError.BillingUnavailable:
                    response.CustomMessage = "Billing seems to be unavailable, please try again later.";
                    break;
                case PurchaseError.PaymentInvalid:
                    response.CustomMessage = "Payment seems to be invalid, please try again.";
                    break;
                case PurchaseError.PaymentNotAllowed:
                    response.CustomMessage = "Payment does not seem to be enabled/allowed, please try again.";
                    break;
                case PurchaseError.RestoreFailed:
                    response.CustomMessage = "Unable to restore previous purchase, please try again.";
                    break;
                // Any PurchaseError without its own case falls back to the exception's own
                // message.
                default:
                    response.CustomMessage = purchaseEx.Message;
                    break;
            }

            response.Code = (int)ResponseStatus.InternalServerError;
            return response;
        }
    }
}
