using System;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CalvaLio.Enums;
using CalvaLio.Resx;
using CalvaLio.Services;
using Xamarin.Forms;

namespace CalvaLio.CustomClasses
{
    public static class Utility
    {
        // GSM 03.38 default alphabet (without the escape code) and its extension table.
        private const string GsmAlphabet = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà"
            + "\f^{}\\[~]|€";

        /// <summary>
        /// The text for key in AppResources, or null when there is none.
        /// </summary>
        public static string Translate(this string key)
        {
            return AppResources.ResourceManager.GetString(key, CultureInfo.CurrentUICulture);
        }

        public static bool IsValidEmail(string email)
        {
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// Digits only, 6 to 20 of them (ChangePhoneFormatPage allows formats of up to 20 digits).
        /// </summary>
        public static bool IsValidPhoneNumber(string phone)
        {
            return Regex.IsMatch(phone ?? "", @"^[0-9]{6,20}$");
        }

        public static string StripNonNumbers(this string text)
        {
            return new string((text ?? "").Where(c => c >= '0' && c <= '9').ToArray());
        }

        public static bool IsGsmAlphabet(string text)
        {
            return text.All(c => GsmAlphabet.IndexOf(c) >= 0);
        }

        public static string ReplaceQuotesWithGsmEquivalent(string text)
        {
            return text?.Replace('\u2018', '\'').Replace('\u2019', '\'').Replace('\u201A', '\'').Replace('\u201B', '\'')
                .Replace('\u201C', '"').Replace('\u201D', '"').Replace('\u201E', '"').Replace('\u201F', '"');
        }

        public static bool IsSubuser()
        {
            return GetValueFromJwt<bool>("isSubuser");
        }

        /// <summary>
        /// Reads a claim of the stored access token without validating it; default(T) when the
        /// claim is missing.
        /// </summary>
        public static T GetValueFromJwt<T>(string claimName)
        {
            var token = new JwtSecurityTokenHandler().ReadJwtToken((string)Application.Current.Properties["AccessToken"]);
            var claim = token.Claims.FirstOrDefault(c => c.Type == claimName);
            return claim == null ? default : (T)Convert.ChangeType(claim.Value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Stores the company's SMS settings in App; false when they could not be fetched.
        /// </summary>
        public static async Task<bool> TryToGetAndStoreSmsSettingsInApp()
        {
            var response = await CompanyServices.GetSmsSettings();
            if (response.Code != CustomResponseCode.Ok)
                return false;
            try
            {
                App.WelcomeText = response.Content.WelcomeText;
                App.CountryIsoCode = response.Content.CountryIsoCode;
                App.SmsBlackoutPeriod = response.Content.SmsBlackoutPeriod;
                return true;
            }
            catch
            {
                // A field the service could not read is missing from Content.
                return false;
            }
        }
    }
}
