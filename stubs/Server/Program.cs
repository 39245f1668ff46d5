// Replacement of the CalvaLio app's REST backend for local runs and tests: every route lives under
// /v1, data is held in memory, and the mail and texts it sends are written to standard output
// (the outbox), one block each: "=== MAIL to <address>: <subject>" or "=== SMS to <number>",
// then the body lines, then "=== END".
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

const int PageSize = 20, FreeCustomers = 100, SmsBlackoutDays = 7;
var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

var key = RandomNumberGenerator.GetBytes(32);
var users = new List<User>();
var companies = new List<Company>();
var customers = new List<Customer>();
var rewards = new List<Reward>();
var changes = new List<Change>();
var verifyCodes = new Dictionary<string, int>();
var resetCodes = new Dictionary<string, int>();
var paidTokens = new HashSet<string>();
var nextId = 1;
var gate = new object();

// Test-only: stands in for the app store's verification of a purchase token. Only tests call it.
app.MapPost("/test/store/paid", (string purchaseToken) =>
{
	lock (gate) paidTokens.Add(purchaseToken);
	return Results.Json(new { code = 0 });
});

app.Map("/v1/{**path}", async (HttpContext c, string? path) =>
{
	var text = await new StreamReader(c.Request.Body).ReadToEndAsync();
	JsonObject b = new();
	try { if (text.Trim().Length > 0) b = JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject ?? b; } catch { }
	lock (gate) return Results.Json(Handle(c.Request, path ?? "", b));
});

app.Run();

object Handle(HttpRequest r, string path, JsonObject b)
{
	var seg = path.Trim('/').Split('/');
	var id = seg.Length > 1 && int.TryParse(seg[1], out var x) ? x : 0;
	var route = r.Method + " /" + string.Join('/', seg.Select(s => int.TryParse(s, out _) ? "{id}" : s));
	var q = r.Query;
	var now = DateTime.UtcNow;
	int page = int.TryParse(q["page"], out var p) && p > 0 ? p : 1;
	IEnumerable<T> Page<T>(IEnumerable<T> xs) => xs.Skip((page - 1) * PageSize).Take(PageSize);

	switch (route)
	{
		case "POST /signup":
		{
			string? email = S(b, "Email")?.Trim(), name = S(b, "Name")?.Trim(), pw = S(b, "Password");
			if (Blank(email) || !email!.Contains('@') || Blank(name) || Blank(pw)) return C(1);
			if (users.Any(u => !u.IsSub && Same(u.Email, email))) return C(102);
			var co = new Company { Id = nextId++, Name = name!, Joined = now, WelcomeText = $"Welcome to {name}!" };
			var owner = new User { Id = nextId++, CompanyId = co.Id, Email = email, Name = name!, Password = pw! };
			companies.Add(co);
			users.Add(owner);
			var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
			verifyCodes[code] = owner.Id;
			Mail(email, "Verify your email", $"Open this link to verify your email address:\n{r.Scheme}://{r.Host}/v1/verify?code={code}");
			return C(0);
		}
		case "GET /verify":
		{
			if (!verifyCodes.Remove(q["code"].ToString(), out var uid) || users.Find(u => u.Id == uid) is not { } u) return C(105);
			u.Verified = true;
			return C(0);
		}
		case "POST /login":
		{
			var sub = q["isSubuser"] == "true";
			var login = S(b, sub ? "Username" : "EmailOrUsername") ?? "";
			var u = users.Find(u => (u.IsSub ? Same(u.Username, login) : !sub && Same(u.Email, login)) && u.Password == S(b, "Password"));
			if (u == null) return C(101);
			if (!u.IsSub && !u.Verified) return C(202);
			return new { code = 0, token = Token(u) };
		}
		case "POST /password/recover":
		{
			var u = users.Find(u => !u.IsSub && Same(u.Email, S(b, "Email")?.Trim()));
			if (u == null) return C(106);
			SendResetCode(u);
			return C(0);
		}
		case "POST /password/reset":
		{
			var pw = S(b, "Password");
			if (Blank(pw)) return C(1);
			if (!resetCodes.Remove(S(b, "ChangePasswordCode")?.Trim() ?? "", out var uid) || users.Find(u => u.Id == uid) is not { } u) return C(105);
			u.Password = pw!;
			return C(0);
		}
	}

	var me = Me(r);
	if (me == null) return C(401);
	var company = companies.First(co => co.Id == me.CompanyId);
	var cid = company.Id;
	var ownerOnly = route is "GET /password/emailCode" or "DELETE /me" or "PATCH /company" or "PATCH /company/welcomeText" or "POST /sms"
		or "POST /subusers" or "GET /subusers" or "DELETE /subusers/{id}" || route == "PATCH /subusers/{id}" && id != me.Id;
	if (me.IsSub && ownerOnly) return C(401);
	var active = company.Expire > now;
	var mine = customers.Where(cu => cu.CompanyId == cid);
	var history = changes.Where(ch => ch.CompanyId == cid);
	var customer = mine.FirstOrDefault(cu => cu.Id == id);
	var reward = rewards.Find(rw => rw.CompanyId == cid && rw.Id == id);

	switch (route)
	{
		case "GET /password/emailCode":
			SendResetCode(me);
			return C(0);
		case "DELETE /me":
			users.RemoveAll(u => u.CompanyId == cid);
			companies.Remove(company);
			customers.RemoveAll(cu => cu.CompanyId == cid);
			rewards.RemoveAll(rw => rw.CompanyId == cid);
			changes.RemoveAll(ch => ch.CompanyId == cid);
			return C(0);
		case "PATCH /company":
		{
			string? name = S(b, "name"), cc = S(b, "countryCode"), iso = S(b, "countryIsoCode");
			if (name == null && (Blank(cc) || iso == null) || name != null && Blank(name)) return C(1);
			if (name != null) company.Name = name.Trim();
			// "Can't find my country" sends code 0 and an empty ISO code: texting is off.
			if (!Blank(cc) && iso != null) (company.CountryCode, company.CountryIsoCode) = (Blank(iso) ? null : cc, iso);
			return C(0);
		}
		case "PATCH /company/welcomeText":
		{
			if (S(b, "password") != me.Password) return C(104);
			var t = S(b, "welcomeText") ?? "";
			if (HasLink(t)) return C(606);
			company.WelcomeText = t;
			return C(0);
		}
		case "GET /company/smsSettings":
			return new { code = 0, welcomeText = company.WelcomeText, countryIsoCode = company.CountryIsoCode, smsBlackoutPeriod = SmsBlackoutDays };

		case "POST /customer":
		{
			var phone = Digits(S(b, "phone"));
			var points = N(b, "points") ?? 0;
			if (phone == "" || b["points"] != null && N(b, "points") == null) return C(1);
			if (mine.Any(cu => cu.Phone == phone)) return C(301);
			if (mine.Count() >= FreeCustomers && !active) return C(501);
			var cu = new Customer { Id = nextId++, CompanyId = cid, Phone = phone, Name = S(b, "name")?.Trim() ?? "", Points = points, Notes = S(b, "notes") ?? "", Joined = now };
			customers.Add(cu);
			if (B(b, "isSendWelcomeText") && !Blank(company.CountryCode) && !Blank(company.WelcomeText))
				Sms(company, phone, company.WelcomeText!);
			return new { code = 0, id = cu.Id };
		}
		case "GET /customer":
		{
			var phone = Digits(q["phone"]);
			var cu = mine.FirstOrDefault(cu => cu.Phone == phone);
			if (cu == null) return C(303);
			return new { code = 0, id = cu.Id, name = cu.Name, phone = cu.Phone, joinDate = cu.Joined, points = cu.Points, earned = Total(cu.Phone, "earned"), redeemed = Total(cu.Phone, "redeemed"), notes = cu.Notes };
		}
		case "PATCH /customer/{id}":
		{
			if (customer == null) return C(404);
			if (b.Count == 0 || b["points"] != null && N(b, "points") == null) return C(1);
			if (S(b, "phone") != null)
			{
				var phone = Digits(S(b, "phone"));
				if (phone == "") return C(1);
				if (mine.Any(cu => cu.Phone == phone && cu != customer)) return C(301);
				foreach (var ch in history.Where(ch => ch.Phone == customer.Phone)) ch.Phone = phone;
				customer.Phone = phone;
			}
			if (S(b, "name") is { } name) customer.Name = name.Trim();
			if (N(b, "points") is { } points) customer.Points = points;
			if (S(b, "notes") is { } notes) customer.Notes = notes;
			return C(0);
		}
		case "DELETE /customer/{id}":
			if (customer == null) return C(404);
			customers.Remove(customer);
			return C(0);
		case "GET /customers":
			return new { code = 0, customers = Page(mine.OrderByDescending(cu => cu.Joined)).Select(Row) };
		case "GET /customers/search":
		{
			var words = q["name"].ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			var phone = Digits(q["phone"]);
			var found = mine.Where(cu => words.All(w => cu.Name.Contains(w, StringComparison.OrdinalIgnoreCase)) && cu.Phone.Contains(phone));
			return new { code = 0, customers = Page(found.OrderByDescending(cu => cu.Joined)).Select(Row) };
		}
		case "GET /emailCustomerCsv":
		{
			var csv = new StringBuilder("phone,name,points,earned,redeemed,joinDate,notes");
			foreach (var cu in mine.OrderBy(cu => cu.Joined))
				csv.Append($"\n{cu.Phone},{Csv(cu.Name)},{cu.Points},{Total(cu.Phone, "earned")},{Total(cu.Phone, "redeemed")},{cu.Joined:yyyy-MM-ddTHH:mm:ssZ},{Csv(cu.Notes)}");
			Mail(users.First(u => u.CompanyId == cid && !u.IsSub).Email, $"Customers of {company.Name} (customers.csv)", csv.ToString());
			return C(0);
		}

		case "POST /rewards":
		{
			var cost = N(b, "cost");
			var d = S(b, "description")?.Trim();
			if (cost == null || Blank(d)) return C(1);
			var rw = new Reward { Id = nextId++, CompanyId = cid, Cost = cost.Value, Description = d! };
			rewards.Add(rw);
			return new { code = 0, id = rw.Id };
		}
		case "GET /rewards":
			return new { code = 0, rewards = rewards.Where(rw => rw.CompanyId == cid).OrderBy(rw => rw.Cost).ThenBy(rw => rw.Id).Select(rw => new { id = rw.Id, cost = rw.Cost, description = rw.Description }) };
		case "PATCH /rewards/{id}":
		{
			if (reward == null) return C(404);
			var d = S(b, "description")?.Trim();
			if (b.Count == 0 || b["cost"] != null && N(b, "cost") == null || d != null && Blank(d)) return C(1);
			if (d != null) reward.Description = d;
			if (N(b, "cost") is { } cost) reward.Cost = cost;
			return C(0);
		}
		case "DELETE /rewards/{id}":
			if (reward == null) return C(404);
			rewards.Remove(reward);
			return C(0);

		case "POST /analytic":
		{
			var type = q["type"].ToString();
			var points = N(b, "points");
			var phone = Digits(S(b, "phone"));
			if (type is not ("earned" or "redeemed") || points == null || phone == "") return C(1);
			changes.Add(new Change { Id = nextId++, CompanyId = cid, Type = type, Points = points.Value, Phone = phone, Name = S(b, "name") ?? "", By = me.IsSub ? me.Name : me.Email, Time = now });
			return C(0);
		}
		case "GET /analytic":
		{
			object Stats(IEnumerable<(DateTime T, ulong N)> xs)
			{
				ulong Since(int days) => xs.Where(x => x.T >= now.AddDays(-days)).Aggregate(0UL, (a, x) => a + x.N);
				return new { allTime = Since(100000), last30Days = Since(30), last7Days = Since(7) };
			}
			return new
			{
				code = 0, companyName = company.Name, joinDate = company.Joined,
				newCustomers = Stats(mine.Select(cu => (cu.Joined, 1UL))),
				earned = Stats(history.Where(ch => ch.Type == "earned").Select(ch => (ch.Time, ch.Points))),
				redeemed = Stats(history.Where(ch => ch.Type == "redeemed").Select(ch => (ch.Time, ch.Points))),
			};
		}
		case "GET /transactions":
		{
			var phone = Digits(q["phone"]);
			var list = history.Where(ch => phone == "" || ch.Phone == phone).OrderByDescending(ch => ch.Time).ThenByDescending(ch => ch.Id);
			return new
			{
				code = 0,
				transactions = Page(list).Select(ch => new Dictionary<string, object>
				{
					["id"] = ch.Id, ["name"] = ch.Name, ["phone"] = ch.Phone, ["datetime"] = ch.Time, ["adjustedBy"] = ch.By, [ch.Type] = ch.Points,
				}),
			};
		}

		case "POST /sms":
		{
			var msg = S(b, "Message") ?? "";
			if (Blank(msg)) return C(1);
			if (S(b, "Password") != me.Password) return C(104);
			if (!active) return C(601);
			if (company.LastSms > now.AddDays(-SmsBlackoutDays)) return C(605);
			if (HasLink(msg)) return C(606);
			company.LastSms = now;
			foreach (var cu in mine) Sms(company, cu.Phone, msg);
			return C(0);
		}

		case "POST /subusers":
		{
			string? username = S(b, "Username")?.Trim(), name = S(b, "Name")?.Trim(), pw = S(b, "Password");
			if (Blank(username) || Blank(name) || Blank(pw)) return C(1);
			if (users.Any(u => u.IsSub && Same(u.Username, username))) return C(103);
			users.Add(new User { Id = nextId++, CompanyId = cid, IsSub = true, Username = username!, Name = name!, Password = pw! });
			return C(0);
		}
		case "GET /subusers":
			return new { code = 0, subusers = Page(users.Where(u => u.CompanyId == cid && u.IsSub).OrderBy(u => u.Id)).Select(u => new { id = u.Id, name = u.Name, username = u.Username }) };
		case "PATCH /subusers/{id}":
		{
			var u = users.Find(u => u.CompanyId == cid && u.IsSub && u.Id == id);
			if (u == null) return C(404);
			string? name = S(b, "name")?.Trim(), pw = S(b, "password");
			if (name == null && pw == null || name != null && Blank(name) || pw != null && Blank(pw)) return C(1);
			if (name != null) u.Name = name;
			if (pw != null) u.Password = pw;
			return C(0);
		}
		case "DELETE /subusers/{id}":
			return users.RemoveAll(u => u.CompanyId == cid && u.IsSub && u.Id == id) > 0 ? C(0) : C(404);

		case "POST /subscription":
		{
			var token = S(b, "purchaseToken");
			if (Blank(token)) return C(1);
			if (!paidTokens.Contains(token!)) return C(502);
			company.Expire = now.AddMonths(1);
			return C(0);
		}
		case "GET /subscription":
			return new { code = 0, isActive = active, expireEpoch = company.Expire == default ? 0 : new DateTimeOffset(company.Expire).ToUnixTimeMilliseconds() };
	}
	return C(404);

	object Row(Customer cu) => new
	{
		id = cu.Id, phone = cu.Phone, name = cu.Name, points = cu.Points, joinDate = cu.Joined,
		lastTransactionTime = history.Where(ch => ch.Phone == cu.Phone).Select(ch => (DateTime?)ch.Time).Max(),
	};
	ulong Total(string phone, string type) => history.Where(ch => ch.Phone == phone && ch.Type == type).Aggregate(0UL, (a, ch) => a + ch.Points);
}

object C(int code) => new { code };
bool Blank(string? s) => string.IsNullOrWhiteSpace(s);
bool Same(string a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
string Digits(string? s) => new((s ?? "").Where(char.IsAsciiDigit).ToArray());
bool HasLink(string s) => Regex.IsMatch(s, @"https?:|www\.|\b[a-z0-9-]+\.(com|net|org|info|biz|io|co|me|ly|app|shop|xyz)\b", RegexOptions.IgnoreCase);
string Csv(string s) => s.IndexOfAny([',', '"', '\n', '\r']) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
string? S(JsonObject b, string name) => b[name] is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : null;
bool B(JsonObject b, string name) => b[name] is JsonValue v && v.TryGetValue<bool>(out var t) && t;
// A whole number of zero or more, sent as a number or as digits in a string.
ulong? N(JsonObject b, string name) => b[name] is JsonValue v && (v.TryGetValue<ulong>(out var n) || v.TryGetValue<string>(out var s) && s.Trim().All(char.IsAsciiDigit) && ulong.TryParse(s.Trim(), out n)) ? n : null;

string Sign(string data) => Base64Url.EncodeToString(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(data)));
string Token(User u)
{
	var claims = new JsonObject { ["userId"] = u.Id, [u.IsSub ? "username" : "email"] = u.IsSub ? u.Username : u.Email, ["isSubuser"] = u.IsSub, ["companyId"] = u.CompanyId, ["iat"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
	var data = Base64Url.EncodeToString("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"u8) + "." + Base64Url.EncodeToString(Encoding.UTF8.GetBytes(claims.ToJsonString()));
	return data + "." + Sign(data);
}
User? Me(HttpRequest r)
{
	var auth = r.Headers.Authorization.ToString();
	var parts = auth.StartsWith("Bearer ") ? auth[7..].Trim().Split('.') : [];
	if (parts.Length != 3 || Sign(parts[0] + "." + parts[1]) != parts[2]) return null;
	try
	{
		var claims = JsonNode.Parse(Base64Url.DecodeFromChars(parts[1]))!;
		var uid = claims["userId"]!.GetValue<int>();
		return users.Find(u => u.Id == uid && u.CompanyId == claims["companyId"]!.GetValue<int>());
	}
	catch { return null; }
}

void SendResetCode(User u)
{
	string code;
	do code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString(); while (resetCodes.ContainsKey(code));
	resetCodes[code] = u.Id;
	Mail(u.Email, "Your password reset code", $"Your password reset code is {code}. It works once.");
}
void Mail(string to, string subject, string body) => Outbox($"MAIL to {to}: {subject}", body);
void Sms(Company co, string phone, string body) => Outbox($"SMS to {(Blank(co.CountryCode) ? "" : "+" + co.CountryCode!.TrimStart('+'))}{phone}", body);
void Outbox(string head, string body)
{
	Console.Out.Write($"=== {head}\n{body.ReplaceLineEndings("\n")}\n=== END\n");
	Console.Out.Flush();
}

class User { public int Id, CompanyId; public string Email = "", Username = "", Name = "", Password = ""; public bool IsSub, Verified; }
class Company { public int Id; public string Name = ""; public DateTime Joined, Expire; public DateTime? LastSms; public string? CountryCode, CountryIsoCode, WelcomeText; }
class Customer { public int Id, CompanyId; public string Phone = "", Name = "", Notes = ""; public ulong Points; public DateTime Joined; }
class Reward { public int Id, CompanyId; public ulong Cost; public string Description = ""; }
class Change { public int Id, CompanyId; public string Phone = "", Name = "", By = "", Type = ""; public ulong Points; public DateTime Time; }
