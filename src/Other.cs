/*
 * Declares a hook callback delegate that takes a by-ref handled flag, and the ten theme colour
 * slot indices.
 */
using System;
using AddinExpress.AddIns.xlSmartToolbar;

namespace AddinExpress.AddIns.xlSmartToolbar 
{
	internal delegate int CustomHookHandler(IntPtr wParam, IntPtr lParam, ref bool handled);

	public enum ExcelThemeColorSchemeIndex 
	{
		Dark1 = 0,
		Light1,
		Dark2,
		Light2,
		Accent1,
		Accent2,
		Accent3,
		Accent4,
		Accent5,
		Accent6
	}
}
