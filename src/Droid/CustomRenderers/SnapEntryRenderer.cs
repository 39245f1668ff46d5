/*
 * Replaces the default Android renderer for every Xamarin.Forms Entry through the assembly-level
 * export. It adds fixed padding to the native edit control and moves the caret to the end of the
 * text when focus is requested.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using AndroidX.Core.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using CalvaLio.Droid.CustomRenderers;

using Application = Android.App.Application;
using Color = Android.Graphics.Color;
using Double = System.Double;

using Android.Views;
using Android.Widget;

[assembly: ExportRenderer(typeof(Entry), typeof(SnapEntryRenderer))]
namespace CalvaLio.Droid.CustomRenderers
{
    public class SnapEntryRenderer : EntryRenderer
    {
        public SnapEntryRenderer(Context context) : base(context) { }
        /// <summary>
        /// Pairs the focused state and the empty catch-all state set with colorPrimary, so both
        /// states get the same tint; Android takes the first matching set, so the empty set must
        /// stay last.
        /// </summary>
        public static ColorStateList backgroundTintList = new ColorStateList(new int[][]{
                new int[]
                {
                    Android.Resource.Attribute.StateFocused
                },
                new int[0]},
                new int[]
                {
                    ContextCompat.GetColor(Application.Context, Resource.Color.colorPrimary),
                    ContextCompat.GetColor(Application.Context, Resource.Color.colorPrimary)
                });


        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Control is null until the native view exists, and NewElement is null when the
            // renderer is detached.
            if (Control == null || e.NewElement == null)
            {
                return;
            }

            // Android SetPadding takes raw pixels, in left, top, right, bottom order.
            Control.SetPadding(8,22, 8, 25);
        }

        protected override void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            base.OnFocusChangeRequested(sender, e);
            // Placing the selection at Text.Length puts the caret after the last character, so
            // "abc" gives position 3.
            Control.SetSelection(Control.Text.Length);
        }
    }
}
