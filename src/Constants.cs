/*
 * Holds app-wide settings as static members of one class: platform and resource names, the service
 * base address, an in-app purchase product id, a sandbox switch, a points ceiling and a list of
 * countries with dialing data. No logic runs here beyond field initialization. The const members
 * are fixed at compile time and copied into each place that uses them, so a change only reaches
 * code that is rebuilt. ServerRoot and Countries are set when the class is first initialized at
 * run time instead.
 */
using System.Collections.ObjectModel;
using CalvaLio.Models;

namespace CalvaLio
{
    /// <summary>
    /// All members are const or static, so no instance is needed to read them. ServerRoot is read
    /// from the environment once, during static initialization. Setting CALVALIO_SERVER_ROOT after
    /// that point has no effect for the rest of the process. Reading a const member does not
    /// trigger that initialization.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// A compile-time string. Because it is const, its value is embedded at every use site
        /// rather than looked up at run time.
        /// </summary>
        public const string ResourcePrefix = "CalvaLio.Droid";
        /// <summary>
        /// Also const, so any comparison against it is settled when the calling code compiles.
        /// </summary>
        public const string Platform = "Android";
        /// <summary>
        /// Base address for service calls. Request paths are appended to it, and they sit under the
        /// "/v1" segment. The environment variable CALVALIO_SERVER_ROOT overrides it.
        /// </summary>
        public static readonly string ServerRoot = System.Environment.GetEnvironmentVariable("CALVALIO_SERVER_ROOT") ?? "https://api.rewards-service.example/v1"; // LIVE
        /// <summary>
        /// The purchase product identifier is kept as a const, so every caller that refers to it
        /// gets this exact text baked in.
        /// </summary>
        public const string IapProductId = "completeplan_01";
        /// <summary>
        /// Because this is a const false, the compiler treats any if (IsSandbox) branch as
        /// unreachable and may warn about it. Switching to true therefore changes behavior only
        /// after recompiling the code that reads it.
        /// </summary>
        public const bool IsSandbox = false;

        /// <summary>
        /// One trillion (10^12). This is far above uint.MaxValue of 4,294,967,295, so the ceiling
        /// needs a 64-bit type. Being unsigned, it also rules out negative values in comparisons
        /// against it.
        /// </summary>
        public const ulong MaxPoints = 1000000000000;

        /// <summary>
        /// A public static field that is not readonly. Any code can replace the whole collection or
        /// add and remove entries. Adds and removes raise CollectionChanged, so views bound to the
        /// same instance refresh; replacing the field with a new collection does not. Entries are
        /// mostly alphabetical, but United States appears both first and last, giving 56 entries
        /// with 55 distinct names. PhoneCode alone does not identify a country: "1" is shared by
        /// United States, Canada and Puerto Rico. Many entries leave PhoneFormatExample as an empty
        /// string, so code that reads it must cope with having no example.
        /// </summary>
        public static ObservableCollection<CountryModel> Countries = new ObservableCollection<CountryModel>
        {
            new CountryModel {Name = "United States", PhoneCode = "1", IsoCode = "us", PhoneFormatExample = "(123)456-7890-0000"},
            new CountryModel {Name = "Australia", PhoneCode = "61", IsoCode = "au", PhoneFormatExample = "(04)1234 5678 0000"},
            new CountryModel {Name = "Austria", PhoneCode = "43", IsoCode = "at", PhoneFormatExample = ""},
            new CountryModel {Name = "Belgium", PhoneCode = "32", IsoCode = "be", PhoneFormatExample = "0123 45 67 89 0000"},
            new CountryModel {Name = "Brazil", PhoneCode = "55", IsoCode = "br", PhoneFormatExample = "(11)98765-4321-0000"},
            new CountryModel {Name = "Canada", PhoneCode = "1", IsoCode = "ca", PhoneFormatExample = "(123)456-7890-0000"},
            new CountryModel {Name = "China", PhoneCode = "86", IsoCode = "cn", PhoneFormatExample = "123-4567-8900-0000"},
            new CountryModel {Name = "Denmark", PhoneCode = "45", IsoCode = "dk", PhoneFormatExample = "12-34-56-78-9000"},            
            new CountryModel {Name = "Finland", PhoneCode = "358", IsoCode = "fi", PhoneFormatExample = ""},
            new CountryModel {Name = "France", PhoneCode = "33", IsoCode = "fr", PhoneFormatExample = "01 23 45 67 89 0000"},
            new CountryModel {Name = "Georgia", PhoneCode = "995", IsoCode = "ge", PhoneFormatExample = "512-345 678 0000 "},
            new CountryModel {Name = "Germany", PhoneCode = "49", IsoCode = "de", PhoneFormatExample = ""},
            new CountryModel {Name = "Greece", PhoneCode = "30", IsoCode = "gr", PhoneFormatExample = ""},
            new CountryModel {Name = "Greenland", PhoneCode = "299", IsoCode = "gl", PhoneFormatExample = "12 34 56 89 0000"},
            new CountryModel {Name = "Hong Kong", PhoneCode = "852", IsoCode = "hk", PhoneFormatExample = ""},
            new CountryModel {Name = "Hungary", PhoneCode = "36", IsoCode = "hu", PhoneFormatExample = "12 345 6789 0000"},
            new CountryModel {Name = "Iceland", PhoneCode = "354", IsoCode = "is", PhoneFormatExample = "123 4567 89 0000"},
            new CountryModel {Name = "India", PhoneCode = "91", IsoCode = "in", PhoneFormatExample = "1234-567890-0000"},
            new CountryModel {Name = "Indonesia", PhoneCode = "62", IsoCode = "id", PhoneFormatExample = ""},
            new CountryModel {Name = "Ireland", PhoneCode = "353", IsoCode = "ie", PhoneFormatExample = ""},
            new CountryModel {Name = "Israel", PhoneCode = "972", IsoCode = "il", PhoneFormatExample = ""},
            new CountryModel {Name = "Italy", PhoneCode = "39", IsoCode = "it", PhoneFormatExample = ""},
            new CountryModel {Name = "Japan", PhoneCode = "81", IsoCode = "jp", PhoneFormatExample = ""},
            new CountryModel {Name = "Luxembourg", PhoneCode = "352", IsoCode = "lu", PhoneFormatExample = ""},
            new CountryModel {Name = "Macau", PhoneCode = "853", IsoCode = "mo", PhoneFormatExample = "1234 5678 0000"},
            new CountryModel {Name = "Macedonia", PhoneCode = "389", IsoCode = "mk", PhoneFormatExample = ""},
            new CountryModel {Name = "Malaysia", PhoneCode = "60", IsoCode = "my", PhoneFormatExample = ""},
            new CountryModel {Name = "Mexico", PhoneCode = "52", IsoCode = "mx", PhoneFormatExample = ""},
            new CountryModel {Name = "Monaco", PhoneCode = "377", IsoCode = "mc", PhoneFormatExample = "12 34 56 78 0000"},
            new CountryModel {Name = "Netherlands", PhoneCode = "31", IsoCode = "nl", PhoneFormatExample = ""},
            new CountryModel {Name = "New Zealand", PhoneCode = "64", IsoCode = "nz", PhoneFormatExample = ""},
            new CountryModel {Name = "Norway", PhoneCode = "47", IsoCode = "no", PhoneFormatExample = "12 34 56 78 90 00 00"},
            new CountryModel {Name = "Philippines", PhoneCode = "63", IsoCode = "ph", PhoneFormatExample = "(123)456 7890 0000"},
            new CountryModel {Name = "Poland", PhoneCode = "48", IsoCode = "pl", PhoneFormatExample = "123 456 789 0000"},
            new CountryModel {Name = "Portugal", PhoneCode = "351", IsoCode = "pt", PhoneFormatExample = ""},
            new CountryModel {Name = "Puerto Rico", PhoneCode = "1", IsoCode = "pr", PhoneFormatExample = "123-456-7890-0000"},
            new CountryModel {Name = "Romania", PhoneCode = "40", IsoCode = "ro", PhoneFormatExample = ""},
            new CountryModel {Name = "Russia", PhoneCode = "7", IsoCode = "ru", PhoneFormatExample = "123 456-78-90-0000"},
            new CountryModel {Name = "Saudi Arabia", PhoneCode = "966", IsoCode = "sa", PhoneFormatExample = ""},
            new CountryModel {Name = "Serbia", PhoneCode = "381", IsoCode = "rs", PhoneFormatExample = ""},
            new CountryModel {Name = "Singapore", PhoneCode = "65", IsoCode = "sg", PhoneFormatExample = "1234 5678 0000"},
            new CountryModel {Name = "Slovenia", PhoneCode = "386", IsoCode = "si", PhoneFormatExample = ""},
            new CountryModel {Name = "South Africa", PhoneCode = "27", IsoCode = "za", PhoneFormatExample = ""},
            new CountryModel {Name = "South Korea", PhoneCode = "82", IsoCode = "kr", PhoneFormatExample = ""},
            new CountryModel {Name = "Spain", PhoneCode = "34", IsoCode = "es", PhoneFormatExample = "123 456 789 0000"},          
            new CountryModel {Name = "Swedan", PhoneCode = "46", IsoCode = "se", PhoneFormatExample = ""},
            new CountryModel {Name = "Switzerland", PhoneCode = "41", IsoCode = "ch", PhoneFormatExample = "078 123 45 67 0000"},
            new CountryModel {Name = "Taiwan", PhoneCode = "886", IsoCode = "tw", PhoneFormatExample = ""},
            new CountryModel {Name = "Thailand", PhoneCode = "66", IsoCode = "th", PhoneFormatExample = ""},
            new CountryModel {Name = "Tunisia", PhoneCode = "216", IsoCode = "tn", PhoneFormatExample = "12 345 678 0000"},
            new CountryModel {Name = "Turkey", PhoneCode = "90", IsoCode = "tr", PhoneFormatExample = "123 456 78 90 0000" },
            new CountryModel {Name = "Ukraine", PhoneCode = "380", IsoCode = "ua", PhoneFormatExample = ""},
            new CountryModel {Name = "UAE", PhoneCode = "971", IsoCode = "ae", PhoneFormatExample = ""},
            new CountryModel {Name = "United Kingdom", PhoneCode = "44", IsoCode = "gb", PhoneFormatExample = "12345 678 900 0000"},
            new CountryModel {Name = "United States", PhoneCode = "1", IsoCode = "us", PhoneFormatExample = "(123)456-7890-0000"},
            new CountryModel {Name = "Vietnam", PhoneCode = "84", IsoCode = "vn", PhoneFormatExample = "034 567 8900 0000"},
        };
    }
}
