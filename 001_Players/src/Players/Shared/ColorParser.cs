/*
 * Thin wrappers over Android's Color; FromHex returns the parsed Color boxed as object.
 */
using Android.Graphics;
using System;

namespace Players.Shared
{
	static class ColorParser
	{
		public static Color FromRGB(int r, int g, int b)
		{
			return Color.Rgb(r, g, b);
		}

		public static Object FromHex(String colorString)
		{
			return Color.ParseColor(colorString);
		}
	}
}
