/*
 * Holds shared constants and layout sizes for the toolbar controls, plus a helper that builds
 * product information from the running assembly's version and localized strings. The sizes are
 * unscaled pixel values that controls such as ToolbarButton pass through DPI scaling before use.
 */
using System;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Excel;
using AddinExpress.XL;
using AddinExpress.MSO;

namespace AddinExpress.AddIns.xlSmartToolbar
{
	public static class Consts {
		/// <summary>
		/// Standard Windows base for private window messages; MSG_MSOCLICK lies 31 above it, at
		/// 0x41F.
		/// </summary>
		public const int WM_USER = 0x400;
		public const int MSG_MSOCLICK = WM_USER + 31;
    
		public static int ToolbarImageSize = 32;
		public static int ToolbarDefaultIndent = 1;
		public static int ToolbarVerticalIndent = 2;
		public static int ToolbarDefaultControlWidth = 40;
		/// <summary>
		/// Static fields initialize in textual order, so derived sizes capture earlier values once:
		/// this is 40 + 8 = 48, and a later change to ToolbarDefaultControlWidth leaves it at 48.
		/// </summary>
		public static int ToolbarSplitButtonWidth = ToolbarDefaultControlWidth + 8;
		public static int ToolbarButtonTextIndent = 4;
		public static int ToolbarColorButtonWidth = 60;
		public static int ToolbarColorArrowWidth = 20;
		public static int ToolbarColorButtonColorIndent = ToolbarButtonTextIndent;
		public static int ToolbarColorButtonColorWidth = ToolbarImageSize;
		public static int ToolbarColorButtonColorHeight = 6;
		public static int ToolbarDropDownHeight = ToolbarImageSize;
		public static int ToolbarDropDownWidth = 168;

    public static Common.AdxThreadInfoProperties GetThreadInfoProperties() {
      Common.AdxThreadInfoProperties props = new Common.AdxThreadInfoProperties();
      // The version comes from the executing assembly itself; every other property is a localized
      // resource string.
      string prodVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
      props.ProductVersion = prodVersion;                                  
      props.ProductName = AddinExpress.AddIns.xlSmartToolbar.Localization.strings.ProductName;
      props.ProductKeyPrefix = AddinExpress.AddIns.xlSmartToolbar.Localization.strings.ProductKeyPrefix;
      props.ProductHomePage = AddinExpress.AddIns.xlSmartToolbar.Localization.strings.ProductHomePage;
      props.ProductBuyPage = AddinExpress.AddIns.xlSmartToolbar.Localization.strings.ProductBuyPage;
      props.HelpFilename = AddinExpress.AddIns.xlSmartToolbar.Localization.strings.ProductHelpLink;
      props.ProductProtKey = AddinExpress.AddIns.xlSmartToolbar.Localization.strings.ProductProtKey;

      return props;
    }    
  }
}
