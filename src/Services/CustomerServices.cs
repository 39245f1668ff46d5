/*
 * Wraps the server's customer endpoints in static async methods. Each method opens an
 * AuthorizedHttpClient, sends one request under Constants.ServerRoot, parses the reply body as
 * dynamic JSON and copies its "code" field into a new ServiceResponse. GetCustomer writes
 * single-customer fields on code 0. GetCustomers and SearchCustomers instead replace Content with
 * a list of CustomerModel, using the same per-item mapping. Each method's empty catch absorbs any
 * exception, so the caller gets the response as it stood when the failure happened. No state is
 * shared between calls.
 */
using Newtonsoft.Json;
using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using CalvaLio.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CalvaLio.Services
{
	public class CustomerServices
	{
		
		
		/// <summary>
		/// Posts one JSON object whose keys are exactly the parameter names, with points serialized
		/// as a number, and reports only the returned code.
		/// </summary>
		public static async Task<ServiceResponse> AddCustomer (string phone, string name , ulong points, bool isSendWelcomeText, string notes)
		{
			ServiceResponse response = new ServiceResponse();
			try
			{
				using (var client = new AuthorizedHttpClient())
				{
		
					var AddCustomerUri = new Uri($"{Constants.ServerRoot}/customer");

					var json = JsonConvert.SerializeObject(new
					{
						phone = phone,
						name = name,
						points = points,
						isSendWelcomeText = isSendWelcomeText,
						notes = notes,
					});

					var content = new StringContent(json, Encoding.UTF8, "application/json");
					var postResponse = await client.PostAsync(AddCustomerUri, content);

					// The HTTP status is never inspected, so an error reply is judged only by the
					// code in its body; .Result blocks until the body has been read.
					string jsonResult = postResponse.Content.ReadAsStringAsync().Result;

					dynamic responseObject = JsonConvert.DeserializeObject(jsonResult);

					// If the body is empty or not a JSON object with a code, the dynamic access
					// throws, and the empty catch leaves Code at its initial value.
					response.Code = responseObject.code;
					

				}
			}
			catch
			{
				
			}
			
			return response;
		}

		public static async Task<ServiceResponse> GetCustomer(string phone)
		{
			ServiceResponse response = new ServiceResponse();
			try
			{
				using (var client = new AuthorizedHttpClient())
				{
		
					// The phone is escaped for the query, so a leading '+' stays a plus.
					var GetCustomerUri = new Uri($"{Constants.ServerRoot}/customer?phone=" + Uri.EscapeDataString(phone));
					var getResponse = await client.GetAsync(GetCustomerUri);
					string jsonResult = getResponse.Content.ReadAsStringAsync().Result;

					dynamic responseObject = JsonConvert.DeserializeObject(jsonResult);

					response.Code = responseObject.code;
					
					// Fields are copied only on code 0, and they are written into the object
					// already held by response.Content rather than a new one.
					if(response.Code == 0)
					{
						response.Id = responseObject.id;
						response.Content.Name = (string)responseObject.name;
						response.Content.Phone = (string)responseObject.phone;
						response.Content.JoinDate = (string)responseObject.joinDate;
						// A null or negative points value throws on this ulong cast, leaving Id,
						// Name, Phone and JoinDate filled but the later fields not.
						response.Content.Points = (ulong)responseObject.points;
						response.Content.Earned = (ulong)responseObject.earned;
						response.Content.Redeemed = (ulong)responseObject.redeemed;
						response.Content.Notes = (string)responseObject.notes;

					}


				}
			}
			catch
			{
				
			}
			
			return response;
		}

		/// <summary>
		/// Sends a one-key object built from the property name and value; for example, property
		/// "name" with value "Ann" yields {"name":"Ann"}, PATCHed via MyPatchAsync to the
		/// customer's own path.
		/// </summary>
		public static async Task<ServiceResponse> UpdateCustomer<T>(int customerId, string property, T value)
		{
			ServiceResponse response = new ServiceResponse();
			try
			{
				using (var client = new AuthorizedHttpClient())
				{
					var dic = new Dictionary<string, T>();
					dic.Add(property, value);
					var UpdateCustomerUri = new Uri($"{Constants.ServerRoot}/customer/{customerId}");

					HttpContent content = new StringContent(JsonConvert.SerializeObject(dic),Encoding.UTF8, "application/json");
					var patchResponse = await client.MyPatchAsync(UpdateCustomerUri, content);

   			        string jsonResult = patchResponse.Content.ReadAsStringAsync().Result;

					dynamic responseObject = JsonConvert.DeserializeObject(jsonResult);

					response.Code = responseObject.code;

				}
			}
			catch
			{ }
			
			return response;
		}

		/// <summary>
		/// Issues a DELETE on the customer's path and reports only the returned code.
		/// </summary>
		public static async Task<ServiceResponse> DeleteCustomer (int customerId) 
		{

			ServiceResponse response = new ServiceResponse();
			try
			{
				using (var client = new AuthorizedHttpClient())
				{

					var DeleteCustomerUri = new Uri($"{Constants.ServerRoot}/customer/{customerId}");

					var deleteResponse = await client.DeleteAsync(DeleteCustomerUri);

					string jsonResult = deleteResponse.Content.ReadAsStringAsync().Result;

					dynamic responseObject = JsonConvert.DeserializeObject(jsonResult);

					response.Code = responseObject.code;


				}
			}
			catch
			{ }

			return response;
		}

		/// <summary>
		/// The page number is passed through unchecked, and the server decides what each page
		/// holds.
		/// </summary>
		public static async Task<ServiceResponse> GetCustomers(int page)
		{
			ServiceResponse response = new ServiceResponse();
			try
			{
				using (var client = new AuthorizedHttpClient())
				{
		
					var GetCustomersUri = new Uri($"{Constants.ServerRoot}/customers?page={page}");
					var getResponse = await client.GetAsync(GetCustomersUri);
					string jsonResult = getResponse.Content.ReadAsStringAsync().Result;

					dynamic responseObject = JsonConvert.DeserializeObject(jsonResult);
					response.Code = responseObject.code;
					
					if(response.Code == 0)
					{
						List<CustomerModel> customerList = new List<CustomerModel>();
						foreach (var customer in responseObject.customers)
						{
							// A null lastTransactionTime gives -1; otherwise the invariant-parsed
							// time is made local and subtracted from now, with .Days truncating.
							// For example, 30 hours ago gives 1, meaning "Updated yesterday", and
							// 20 hours gives 0, meaning "Updated today", even across midnight. A
							// future time gives a negative value, which keeps "Never updated".
							int daysSinceLastTransaction = customer.lastTransactionTime == null ? -1 : (DateTime.Now - DateTime.Parse((string)customer.lastTransactionTime, CultureInfo.InvariantCulture).ToLocalTime()).Days;
							string lastUpdated = "Never updated";
							if (daysSinceLastTransaction == 0)
								lastUpdated = "Updated today";
							else if (daysSinceLastTransaction == 1)
								lastUpdated = "Updated yesterday";
							else if (daysSinceLastTransaction > 1)
								lastUpdated = $"Updated {daysSinceLastTransaction} days ago";

							CustomerModel modelToAdd = new CustomerModel();
							modelToAdd.Id = customer.id;
							// ToString turns the phone into text whether the JSON holds it as a
							// string or a number.
							modelToAdd.Phone = customer.phone.ToString();
							modelToAdd.Name = customer.name;
							modelToAdd.Points = customer.points;
							// The join date is shown as an abbreviated month, an unpadded day and
							// a four-digit year, with the month name taken from the current
							// culture, after the translated "Joined" prefix.
							modelToAdd.JoinDate = Utility.Translate("Joined") + " " + DateTime.Parse((string)customer.joinDate, CultureInfo.InvariantCulture).ToLocalTime().ToString("MMM d, yyyy");
							modelToAdd.LastUpdated = lastUpdated;

							customerList.Add(modelToAdd);
						}

						response.Content = customerList;

					}


				}
			}
			catch
			{
				
			}
			
			return response;
		}

		public static async Task<ServiceResponse> SearchCustomers(string name, string phone, int page)
		{
			ServiceResponse response = new ServiceResponse();
			try
			{
				using (var client = new AuthorizedHttpClient())
				{
		
					// The name and phone are escaped for the query.
					var SearchCustomersUri = new Uri($"{Constants.ServerRoot}/customers/search?name={Uri.EscapeDataString(name ?? "")}&phone={Uri.EscapeDataString(phone)}&page={page}");
					var getResponse = await client.GetAsync(SearchCustomersUri);
					string jsonResult = getResponse.Content.ReadAsStringAsync().Result;

					dynamic responseObject = JsonConvert.DeserializeObject(jsonResult);
					response.Code = responseObject.code;
					
					if(response.Code == 0)
					{
						List<CustomerModel> customerList = new List<CustomerModel>();
						foreach (var customer in responseObject.customers)
						{
							// Uses the same day-count rules as the customer list: null means
							// never, 0 means today, 1 means yesterday, and more gives a count.
							int daysSinceLastTransaction = customer.lastTransactionTime == null ? -1 : (DateTime.Now - DateTime.Parse((string)customer.lastTransactionTime, CultureInfo.InvariantCulture).ToLocalTime()).Days;
							string lastUpdated = "Never updated";
							if (daysSinceLastTransaction == 0)
								lastUpdated = "Updated today";
							else if (daysSinceLastTransaction == 1)
								lastUpdated = "Updated yesterday";
							else if (daysSinceLastTransaction > 1)
								lastUpdated = $"Updated {daysSinceLastTransaction} days ago";

							CustomerModel modelToAdd = new CustomerModel();
							modelToAdd.Id = customer.id;
							modelToAdd.Phone = customer.phone.ToString();
							modelToAdd.Name = customer.name;
							modelToAdd.Points = customer.points;
							modelToAdd.JoinDate = Utility.Translate("Joined") + " " + DateTime.Parse((string)customer.joinDate, CultureInfo.InvariantCulture).ToLocalTime().ToString("MMM d, yyyy");
							modelToAdd.LastUpdated = lastUpdated;

							customerList.Add(modelToAdd);
						}

						response.Content = customerList;
					}
				}
			}
			catch
			{
				
			}
			
			return response;
		}
		/// <summary>
		/// Sends a parameterless GET and returns only the code; nothing from the reply besides that
		/// is read.
		/// </summary>
		public static async Task<ServiceResponse> EmailCustomerCsv()
		{
			ServiceResponse response = new ServiceResponse();
			try
			{
				using (var client = new AuthorizedHttpClient())
				{
	
					var EmailCustomerCsvUri = new Uri($"{Constants.ServerRoot}/emailCustomerCsv");
					var getResponse = await client.GetAsync(EmailCustomerCsvUri);
					string jsonResult = getResponse.Content.ReadAsStringAsync().Result;

					dynamic responseObject = JsonConvert.DeserializeObject(jsonResult);
					response.Code = responseObject.code;
				}
			}
			catch
			{
				
			}
			
			return response;
		}
	}
}
