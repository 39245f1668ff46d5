using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace CalvaLio.Extensions
{
    /// <summary>
    /// A busy button is disabled; with circleButton its text turns into "…". HideBusy gives back
    /// the text and enabled state it had before.
    /// </summary>
    public static class ButtonExtension
    {
        private class State
        {
            public string Text;
            public bool IsEnabled;
        }

        private static readonly ConditionalWeakTable<Button, State> Busy = new ConditionalWeakTable<Button, State>();

        public static void ShowBusy(this Button button, bool circleButton = true)
        {
            if (Busy.TryGetValue(button, out _))
                return;
            Busy.Add(button, new State { Text = button.Text, IsEnabled = button.IsEnabled });
            button.IsEnabled = false;
            if (circleButton)
                button.Text = "…";
        }

        public static void HideBusy(this Button button, bool hideCircleButton = true)
        {
            if (!Busy.TryGetValue(button, out var state))
                return;
            Busy.Remove(button);
            button.Text = state.Text;
            button.IsEnabled = state.IsEnabled;
        }
    }
}
