/*
 * Formats a Xamarin.Forms colour, whose channels run from 0 to 1, as a hex string.
 */
using System;
using Xamarin.Forms;

namespace CalvaLio.Extensions
{
    public static class ColorExtension
    {
        /// <summary>
        /// "#AARRGGBB", as SkiaSharp's SKColor.Parse reads it.
        /// </summary>
        public static string GetHexString(this Color color)
        {
            return $"#{Byte(color.A):X2}{Byte(color.R):X2}{Byte(color.G):X2}{Byte(color.B):X2}";
        }

        private static int Byte(double component)
        {
            // For example, 0.5 gives 127.5, which rounds to even as 128 and is written as 80.
            return (int)Math.Round(component * 255);
        }
    }
}
