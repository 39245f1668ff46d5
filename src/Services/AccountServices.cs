/*
 * Wraps the backend's account endpoints under Constants.ServerRoot as static async calls. Each
 * call builds a JSON body or none, sends one request and copies the reply's code field into a new
 * ServiceResponse. Sign-up, log-in, recovery and reset go through a plain HttpClient, while
 * password update, email code and account deletion go through AuthorizedHttpClient. LogIn stores
 * the access token and IsLoggedIn flag in Application.Current.Properties. Logout wipes those
 * properties except the saved email and phone format example, then returns the app to the welcome
 * page. Any exception inside a call is caught, and the ServiceResponse is returned as constructed.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalvaLio.CustomClasses;
using CalvaLio.Models;
using CalvaLio.Pages.WelcomePages;
using Xamarin.Forms;

namespace CalvaLio.Services
{
    public class AccountServices
	{
		/// <summary>
		/// Posts Email, Name and Password as JSON to /signup; the reply body must hold a code
		/// field, and if sending, parsing or reading that field throws, the caller gets the
		/// ServiceResponse untouched.
		/// </summary>
		public static async Task<ServiceResponse> SignUp(string email, string name, string password)
		{
			ServiceResponse response = new ServiceResponse();

			try
			{
				using (HttpClient client = new HttpClient())
				{
					string content = JsonConvert.SerializeObject(new
					{
						Email = email,
						Name = name,
						Password = password
					});

					HttpContent httpContent = new StringContent(content, Encoding.UTF8, "application/json");

					HttpResponseMessage httpResponse = await client.PostAsync(new Uri($"{Constants.ServerRoot}/signup"), httpContent);

					// The body is parsed as dynamic JSON whatever the HTTP status is, so the
					// backend's code field, not the status line, decides the result.
					dynamic httpResult = JsonConvert.DeserializeObject(httpResponse.Content.ReadAsStringAsync().Result);

					response.Code = httpResult.code;
				}
			}
			catch
			{

			}

			return response;
		}

		/// <summary>
		/// isSubuser picks both the body shape and the URL: false sends the input as
		/// EmailOrUsername to /login, true sends it as Username to /login?isSubuser=true.
		/// </summary>
		public static async Task<ServiceResponse> LogIn(string emailOrUsername, string password, bool isSubuser = false)
		{
			ServiceResponse response = new ServiceResponse();

			try
			{
				using (HttpClient client = new HttpClient())
				{
					// Declared dynamic so either anonymous type can be assigned to it and later
					// serialized with its own property names.
					dynamic content;
					string urlString;
					if (!isSubuser)
                    {
						content = new
						{
							EmailOrUsername = emailOrUsername,
							Password = password
						};
						urlString = $"{Constants.ServerRoot}/login";
					}
					else
                    {
						content = new
						{
							Username = emailOrUsername,
							Password = password
						};
						urlString = $"{Constants.ServerRoot}/login?isSubuser=true";
					}

					HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");

					HttpResponseMessage httpResponse = await client.PostAsync(new Uri(urlString), httpContent);

					dynamic httpResult = JsonConvert.DeserializeObject(httpResponse.Content.ReadAsStringAsync().Result);

					response.Code = httpResult.code;

					//Saving user's credentials in app's memory in case of successful login

					if (response.Code == 0)
					{
						// The token is cast to string before storing, and SavePropertiesAsync
						// persists both values so they outlive the current session.
						Application.Current.Properties["AccessToken"] = (string)httpResult.token;

						Application.Current.Properties["IsLoggedIn"] = true;

						await Application.Current.SavePropertiesAsync();
					}

				}
			}
			catch
			{

			}

			return response;
		}

		/// <summary>
		/// Sent with the signed-in user's access token, which tells the backend whose password it is.
		/// </summary>
		public static async Task<ServiceResponse> UpdatePassword(string password)
        {
			ServiceResponse response = new ServiceResponse();

			try
			{
				using (AuthorizedHttpClient client = new AuthorizedHttpClient())
				{
					var content = new
					{
						Password = password,
					};

					HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");

					// The body carries only the new password, posted to /password/update.
					HttpResponseMessage httpResponse = await client.PostAsync(new Uri($"{Constants.ServerRoot}/password/update"), httpContent);

					dynamic httpResult = JsonConvert.DeserializeObject(httpResponse.Content.ReadAsStringAsync().Result);

					response.Code = httpResult.code;
				}
			}
			catch
			{

			}

			return response;
		}

		/// <summary>
		/// Posts only the email, with a plain HttpClient and no stored token, to /password/recover.
		/// </summary>
		public static async Task<ServiceResponse> RecoverPassword(string email)
		{
			ServiceResponse response = new ServiceResponse();

			try
			{
				using (HttpClient client = new HttpClient())
				{
					var content = new
					{
						Email = email,
					};

					HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");

					HttpResponseMessage httpResponse = await client.PostAsync(new Uri($"{Constants.ServerRoot}/password/recover"), httpContent);

					dynamic httpResult = JsonConvert.DeserializeObject(httpResponse.Content.ReadAsStringAsync().Result);

					response.Code = httpResult.code;
				}
			}
			catch
			{

			}

			return response;
		}

		/// <summary>
		/// Sends an authorized GET with no body to /password/emailCode and returns just the reply's
		/// code.
		/// </summary>
		public static async Task<ServiceResponse> EmailCode()
		{
			ServiceResponse response = new ServiceResponse();

			try
			{
				using (AuthorizedHttpClient client = new AuthorizedHttpClient())
				{
					HttpResponseMessage httpResponse = await client.GetAsync(new Uri($"{Constants.ServerRoot}/password/emailCode"));

					dynamic json = JsonConvert.DeserializeObject(httpResponse.Content.ReadAsStringAsync().Result);
					response.Code = json.code;
				}
			}
			catch
			{

			}

			return response;
		}

		/// <summary>
		/// Posts the caller-supplied code together with the new password to /password/reset, with a
		/// plain HttpClient.
		/// </summary>
		public static async Task<ServiceResponse> ResetPassword(string changePasswordCode, string password)
        {
			ServiceResponse response = new ServiceResponse();

			try
			{
				using (HttpClient client = new HttpClient())
				{
					var content = new
					{
						ChangePasswordCode = changePasswordCode,
						Password = password,
					};

					HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");

					HttpResponseMessage httpResponse = await client.PostAsync(new Uri($"{Constants.ServerRoot}/password/reset"), httpContent);

					dynamic httpResult = JsonConvert.DeserializeObject(httpResponse.Content.ReadAsStringAsync().Result);

					response.Code = httpResult.code;
				}
			}
			catch
			{

			}

			return response;
		}

		/// <summary>
		/// Sends an authorized DELETE to /me and leaves local properties as they are; Logout with
		/// accountDeleted true is what clears them without keeping the email.
		/// </summary>
		public static async Task<ServiceResponse> DeleteAccount()
		{
			ServiceResponse response = new ServiceResponse();

			try
			{
				using (AuthorizedHttpClient client = new AuthorizedHttpClient())
				{
					HttpResponseMessage httpResponse = await client.DeleteAsync(new Uri($"{Constants.ServerRoot}/me"));

					dynamic json = JsonConvert.DeserializeObject(httpResponse.Content.ReadAsStringAsync().Result);
					response.Code = json.code;
				}
			}
			catch
			{

			}

			return response;
		}

		/// <summary>
		/// Declared async void, so callers cannot await it; the page swap happens only after the
		/// property save completes.
		/// </summary>
		public static async void Logout(bool accountDeleted = false)
		{
			//Save email for future log in if user decides to logout.
			string email = string.Empty;
			string oldPhoneFormatExample = string.Empty;
			// The values are read before Clear because Clear removes every key; with
			// accountDeleted true both stay empty and nothing is restored.
			if(!accountDeleted)
            {
				if (Application.Current.Properties.ContainsKey("Email"))
				{
					email = (string)Application.Current.Properties["Email"];
				}

				if (Application.Current.Properties.ContainsKey("PhoneFormatExample"))
				{
					oldPhoneFormatExample = (string)Application.Current.Properties["PhoneFormatExample"];
				}
			}

			Application.Current.Properties["AccessToken"] = null;

			Application.Current.Properties["IsLoggedIn"] = null;

			Application.Current.Properties["PurchaseToken"] = null;

			Application.Current.Properties["IsSendWelcomeText"] = null;

			// Clear drops all keys, including the ones set to null just above and any others the
			// app stored.
			Application.Current.Properties.Clear();

			if (!accountDeleted)
            {
				//Leaving saved email upon logout only if user has an account.
				if (!string.IsNullOrWhiteSpace(email))
				{
					Application.Current.Properties["Email"] = email;
				}

				if (!string.IsNullOrWhiteSpace(oldPhoneFormatExample))
				{
					Application.Current.Properties["PhoneFormatExample"] = oldPhoneFormatExample;
				}
			}

			// Saving before swapping the page writes the reduced property set to storage, so a
			// restart also sees the user as logged out.
			await Application.Current.SavePropertiesAsync();

			// A new NavigationPage rooted at WelcomePage replaces the whole page stack.
			Application.Current.MainPage = new NavigationPage(new WelcomePage());

		}
    }
}
