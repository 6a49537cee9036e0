using System;
using System.Drawing;

namespace AddinExpress.AddIns.xlSmartToolbar 
{
	/// <summary>
	/// The colours of the default Office theme, as the host's colour pickers show them.
	/// </summary>
	public static class ExcelThemeColorHelper
	{
		/// <summary>The ten base colours, indexed by ExcelThemeColorSchemeIndex.</summary>
		private static int[] themeColors = { 0x000000, 0xFFFFFF, 0x44546A, 0xE7E6E6, 0x4472C4, 0xED7D31, 0xA5A5A5, 0xFFC000, 0x5B9BD5, 0x70AD47 };

		/// <summary>The picker's columns: the background and text colours first, then the accents.</summary>
		private static ExcelThemeColorSchemeIndex[] columns = {
			ExcelThemeColorSchemeIndex.Light1, ExcelThemeColorSchemeIndex.Dark1, ExcelThemeColorSchemeIndex.Light2, ExcelThemeColorSchemeIndex.Dark2,
			ExcelThemeColorSchemeIndex.Accent1, ExcelThemeColorSchemeIndex.Accent2, ExcelThemeColorSchemeIndex.Accent3,
			ExcelThemeColorSchemeIndex.Accent4, ExcelThemeColorSchemeIndex.Accent5, ExcelThemeColorSchemeIndex.Accent6 };

		public static Color[] DefaultStandardColors = Array.ConvertAll(
			new int[] { 0xC00000, 0xFF0000, 0xFFC000, 0xFFFF00, 0x92D050, 0x00B050, 0x00B0F0, 0x0070C0, 0x002060, 0x7030A0 }, fromRgb);

		/// <summary>
		/// Six rows of ten: the base colours, then five lighter or darker variants of each. How
		/// much lighter or darker depends on the luminance of the base colour.
		/// </summary>
		public static Color[] GetThemeColors()
		{
			Color[] colors = new Color[60];
			for (int column = 0; column < 10; column++)
			{
				Color color = fromRgb(themeColors[(int)columns[column]]);
				float luminance = color.GetBrightness();
				float[] tints = luminance == 1 ? new float[] { -0.05f, -0.15f, -0.25f, -0.35f, -0.5f }
					: luminance == 0 ? new float[] { 0.5f, 0.35f, 0.25f, 0.15f, 0.05f }
					: luminance > 0.8f ? new float[] { -0.1f, -0.25f, -0.5f, -0.75f, -0.9f }
					: luminance < 0.2f ? new float[] { 0.9f, 0.75f, 0.5f, 0.25f, 0.1f }
					: new float[] { 0.8f, 0.6f, 0.4f, -0.25f, -0.5f };
				colors[column] = color;
				for (int row = 1; row < 6; row++)
				{
					float tint = tints[row - 1];
					colors[row * 10 + column] = fromHsl(color.GetHue() / 360, color.GetSaturation(),
						tint < 0 ? luminance * (1 + tint) : luminance + (1 - luminance) * tint);
				}
			}
			return colors;
		}

		private static Color fromRgb(int rgb)
		{
			return Color.FromArgb(255, (rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
		}

		private static Color fromHsl(float hue, float saturation, float luminance)
		{
			float q = luminance < 0.5f ? luminance * (1 + saturation) : luminance + saturation - luminance * saturation;
			float p = 2 * luminance - q;
			return Color.FromArgb(255, hueToRgb(p, q, hue + 1f / 3), hueToRgb(p, q, hue), hueToRgb(p, q, hue - 1f / 3));
		}

		private static int hueToRgb(float p, float q, float t)
		{
			t = t < 0 ? t + 1 : t > 1 ? t - 1 : t;
			float value = t < 1f / 6 ? p + (q - p) * 6 * t : t < 0.5f ? q : t < 2f / 3 ? p + (q - p) * (2f / 3 - t) * 6 : p;
			return (int)Math.Round(value * 255);
		}
	}
}
