using Xamarin.Forms;

namespace CalvaLio.CustomRenderers
{
    /// <summary>
    /// The entry every form uses; the Android head's SnapEntryRenderer styles it.
    /// </summary>
    public class SnapEntry : Entry
    {
    }
}
