/*
 * Sends analytic events to the server and reads analytic and transaction data back, each call
 * through its own AuthorizedHttpClient that is disposed when the call ends. Every reply is parsed
 * as untyped JSON, and its code value is copied into a ServiceResponse. Content is filled only
 * when that code is 0. Transaction pages are turned into view models with local date and time
 * strings and a signed, coloured change. Any exception is caught, and the caller gets the
 * ServiceResponse as it stood at that point.
 */
using CalvaLio.CustomClasses;
using CalvaLio.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CalvaLio.Services
{
	public class AnalyticServices
	{
		/// <summary>
		/// The type goes in the query string while points, phone and name form the JSON body. Only
		/// the reply's code is copied back, so Content is never set here.
		/// </summary>
		public static async Task<ServiceResponse> AddAnalytic(UInt64 points, string type, string phone, string name)
		{
			var parsedResult = new ServiceResponse();
			try
			{
				using (var client = new AuthorizedHttpClient())
				{
					var jsonRequest = new
					{
						points = points,
						phone = phone,
						name = name
					};

					HttpContent content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(jsonRequest), Encoding.UTF8, "application/json");
					var url = new Uri($"{Constants.ServerRoot}/analytic?type={type}");
					var response = await client.PostAsync(url, content);
					var responseContent = await response.Content.ReadAsStringAsync();
					dynamic des = Newtonsoft.Json.JsonConvert.DeserializeObject(responseContent);
					// If the body is not JSON or has no code field, this cast throws and the
					// method returns a ServiceResponse with Code left as constructed.
					parsedResult.Code = (int)des.code;
				}
			}
			catch (Exception)
			{
			}
			return parsedResult;
		}

		public static async Task<ServiceResponse> GetAnalytics()
		{
			var parsedResult = new ServiceResponse();
			try
			{
				using (var client = new AuthorizedHttpClient())
				{
					var url = new Uri($"{Constants.ServerRoot}/analytic");
					var response = await client.GetAsync(url);
					var responseContent = await response.Content.ReadAsStringAsync();
					dynamic des = Newtonsoft.Json.JsonConvert.DeserializeObject(responseContent);
					parsedResult.Code = (int)des.code;
					if (parsedResult.Code == 0)
					{
						// Content is the whole deserialized dynamic object, not a typed model, so
						// callers read its fields by name.
						parsedResult.Content = des;
					}
				}
			}
			catch (Exception)
			{
			}

			return parsedResult;
		}

		/// <summary>
		/// The page number is passed through unchanged, and the server decides what a page holds.
		/// </summary>
		public static async Task<ServiceResponse> GetTransactions(int page)
		{
			var parsedResult = new ServiceResponse();
			try
			{
				using (var client = new AuthorizedHttpClient())
				{
					var url = new Uri($"{Constants.ServerRoot}/transactions?page={page}");
					var response = await client.GetAsync(url);
					var responseContent = await response.Content.ReadAsStringAsync();
					dynamic des = Newtonsoft.Json.JsonConvert.DeserializeObject(responseContent);
					parsedResult.Code = (int)des.code;
					if (parsedResult.Code == 0)
					{
						var transactions = new List<TransactionModel>();
						foreach (var item in des.transactions)
						{
							// The datetime is parsed with invariant culture, moved to device local
							// time and split into two strings. A local time of 15:05 gives a Time
							// of "3:05 PM", and month names and AM/PM follow the current culture.
							var tempItem = new TransactionModel
							{
								Id = (int)item.id,
								Name = (string)item.name,
								Phone = item.phone.ToString(),
								Date = DateTime.Parse((string)item.datetime, CultureInfo.InvariantCulture).ToLocalTime().ToString("MMM d, yyyy"),
								Time = DateTime.Parse((string)item.datetime, CultureInfo.InvariantCulture).ToLocalTime().ToString("h:mm tt"),
								AdjustedBy = (string)item.adjustedBy
							};
							// earned gives a "+" change and redeemed a "-" change. If both are
							// present, redeemed overwrites earned, and if neither is, Change and
							// ChangeColor stay unset.
							if (item.earned != null)
							{
								tempItem.Change = $"+{item.earned}";
								tempItem.ChangeColor = ((Color)Application.Current.Resources["SnapYellow"]);
							}
							if (item.redeemed != null)
							{
								tempItem.Change = $"-{item.redeemed}";
								tempItem.ChangeColor = ((Color)Application.Current.Resources["PlaceholderColor"]);
							}

							transactions.Add(tempItem);
						}
						// Content is set only after every item has converted, so a failure on any
						// one item leaves Content empty for the whole page.
						parsedResult.Content = transactions;
					}
				}
			}
			catch (Exception)
			{
			}

			return parsedResult;
		}

		/// <summary>
		/// Works like GetTransactions but is limited to one phone number, and it builds
		/// CustomerTransactionModel items without name or phone.
		/// </summary>
		public static async Task<ServiceResponse> GetCustomerTransactions(string phone, int page)
		{
			var parsedResult = new ServiceResponse();
			try
			{
				using (var client = new AuthorizedHttpClient())
				{
					// Phone is escaped, so characters such as '+' or '&' reach the server as part of
					// the number.
					var url = new Uri($"{Constants.ServerRoot}/transactions?page={page}&phone={Uri.EscapeDataString(phone)}");
					var response = await client.GetAsync(url);
					var responseContent = await response.Content.ReadAsStringAsync();
					dynamic des = Newtonsoft.Json.JsonConvert.DeserializeObject(responseContent);
					parsedResult.Code = (int)des.code;
					if (parsedResult.Code == 0)
					{
						var transactions = new List<CustomerTransactionModel>();
						foreach (var item in des.transactions)
						{
							var tempItem = new CustomerTransactionModel
							{
								Id = (int)item.id,
								Date = DateTime.Parse((string)item.datetime, CultureInfo.InvariantCulture).ToLocalTime().ToString("MMM d, yyyy"),
								Time = DateTime.Parse((string)item.datetime, CultureInfo.InvariantCulture).ToLocalTime().ToString("h:mm tt"),
								AdjustedBy = (string)item.adjustedBy
							};
							if (item.earned != null)
							{
								tempItem.Change = $"+{item.earned}";
								tempItem.ChangeColor = ((Color)Application.Current.Resources["SnapYellow"]);
							}
							if (item.redeemed != null)
							{
								tempItem.Change = $"-{item.redeemed}";
								tempItem.ChangeColor = ((Color)Application.Current.Resources["PlaceholderColor"]);
							}

							transactions.Add(tempItem);
						}
						// As in GetTransactions, a throw while mapping any item skips this
						// assignment, and Code may already be 0 without Content.
						parsedResult.Content = transactions;
					}
				}
			}
			catch (Exception)
			{
			}

			return parsedResult;
		}
	}
}
