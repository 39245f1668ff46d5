using System.Text;
using Xamarin.Forms;

namespace CalvaLio.CustomClasses
{
    /// <summary>
    /// Lays the typed digits into the saved PhoneFormatExample: each digit of the example is a
    /// slot for one digit, its other characters stay. The text ends at the last digit typed, so
    /// deleting works; digits beyond the example are appended; with no example the text stays.
    /// </summary>
    public class PhoneMaskEntryBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var masked = Mask(e.NewTextValue);
            if (masked != e.NewTextValue)
                ((Entry)sender).Text = masked;
        }

        internal static string Mask(string text)
        {
            var format = Application.Current.Properties.TryGetValue("PhoneFormatExample", out var value) ? value as string : null;
            if (string.IsNullOrEmpty(format) || text == null)
                return text;

            var digits = text.StripNonNumbers();
            var result = new StringBuilder();
            var i = 0;
            foreach (var c in format)
            {
                if (i == digits.Length)
                    break;
                result.Append(c >= '0' && c <= '9' ? digits[i++] : c);
            }
            return result.Append(digits.Substring(i)).ToString();
        }
    }
}
