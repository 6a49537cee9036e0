/*
 * Gives the toolbar access to built-in Office commands by their idMso: label, supertip and
 * screentip text, image, enabled and pressed state, and execution, plus helpers that collapse or
 * restore the ribbon. Each query has two overloads: the one taking only idMso fetches CommandBars
 * from the add-in's Excel application, delegates to the other and releases that COM object in
 * finally, while the one taking CommandBars leaves releasing to the caller so one object can serve
 * many lookups. The Office methods are invoked by name through reflection, and exceptions are
 * swallowed and turned into fallback values.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;

namespace AddinExpress.AddIns.xlSmartToolbar 
{
  public static class MSOUtils 
  {
    
    public static Microsoft.Office.Interop.Excel._Application ExcelApp
    {
      // An as-cast that does not yield an AddinModule gives null, and the member access then
      // throws; the wrappers below catch that.
      get { return (AddinExpress.MSO.ADXAddinModule.CurrentInstance as AddinExpress.AddIns.xlSmartToolbar.AddinModule).ExcelApp; }
    }

    public static string GetLabel(string idMso) 
    {
      Microsoft.Office.Core.CommandBars commandBars = null;
      try 
      {
        commandBars = ExcelApp.CommandBars;                
        // The inner overload catches its own failures, so null is returned only when fetching
        // CommandBars throws; a failed lookup returns an empty string instead.
        return GetLabel(commandBars, idMso);
      } 
      catch (Exception ) 
      {}
      finally 
      {
        if (commandBars != null)
          Common.adxUtils.ReleaseComObject(commandBars);
        commandBars = null;
      }
      return null;
    }

    public static string GetLabel(Microsoft.Office.Core.CommandBars commandBars, string idMso) 
    {
      try 
      {
        // Resolved at run time on the COM object; a null result and any exception both give an
        // empty string.
        object objLabel = commandBars.GetType().InvokeMember("GetLabelMso", BindingFlags.InvokeMethod, null, commandBars, new object[] { idMso });
        if (objLabel == null)
          return string.Empty;
        else
          return objLabel.ToString();
      } 
      catch (Exception ) { ;}
      return string.Empty;
    }

    public static System.Drawing.Image GetImage(string idMso, int size)
    {
      Microsoft.Office.Core.CommandBars commandBars = null;
      try
      {
        commandBars = ExcelApp.CommandBars;
        return GetImage(commandBars, idMso, size);
      }
      catch (Exception)
      { }
      finally
      {
        if (commandBars != null)
          Common.adxUtils.ReleaseComObject(commandBars);
        commandBars = null;
      }
      return null;
    }

    public static System.Drawing.Image GetImage(Microsoft.Office.Core.CommandBars commandBars, string idMso, int size) 
    {
      object imagePictureDisp = null;
      System.Drawing.Image srcImage = null;
      try 
      {
        // The requested size goes through DPI scaling first, and the scaled value is passed as
        // both width and height.
        size = Common.DPIUtils.GetSizeFromDpiInt(size);
        imagePictureDisp = commandBars.GetType().InvokeMember("GetImageMSO", BindingFlags.InvokeMethod, null, commandBars, new object[] { idMso, size, size });                
        if (imagePictureDisp == null)
          return null;

        // If the call or the conversion throws, srcImage stays null and null is returned.
        srcImage = IPictureDispConverter.ConvertPixelByPixel((AddinExpress.MSO.IPictureDisp)imagePictureDisp);
      } 
      catch (Exception) {;}
      finally
      {
        // The bitmap is a copy, so the picture is released once converted.
        if (imagePictureDisp != null)
          Common.adxUtils.ReleaseComObject(imagePictureDisp);
        imagePictureDisp = null;
      }
      return srcImage;
    }

    public static string GetSupertip(string idMso)
    {
      Microsoft.Office.Core.CommandBars commandBars = null;
      try
      {
        commandBars = ExcelApp.CommandBars;
        return GetSupertip(commandBars, idMso);
      }
      catch (Exception)
      { }
      finally
      {
        if (commandBars != null)
          Common.adxUtils.ReleaseComObject(commandBars);
        commandBars = null;
      }
      return null;
    }

    public static string GetSupertip(Microsoft.Office.Core.CommandBars commandBars, string idMso)
    {
      try
      {
        object objSupertip = commandBars.GetType().InvokeMember("GetSupertipMso", BindingFlags.InvokeMethod, null, commandBars, new object[] { idMso });
        if (objSupertip == null)
          return string.Empty;
        else
          return objSupertip.ToString();
      }
      catch (Exception) { ;}
      return string.Empty;
    }

    public static string GetScreentip(string idMso)
    {
      Microsoft.Office.Core.CommandBars commandBars = null;
      try
      {
        commandBars = ExcelApp.CommandBars;
        return GetScreentip(commandBars, idMso);
      }
      catch (Exception)
      { }
      finally
      {
        if (commandBars != null)
          Common.adxUtils.ReleaseComObject(commandBars);
        commandBars = null;
      }
      return null;
    }

    public static string GetScreentip(Microsoft.Office.Core.CommandBars commandBars, string idMso)
    {
      try
      {
        object objScreentip = commandBars.GetType().InvokeMember("GetScreentipMso", BindingFlags.InvokeMethod, null, commandBars, new object[] { idMso });
        if (objScreentip == null)
          return string.Empty;
        else
          return objScreentip.ToString();
      }
      catch (Exception) { ;}
      return string.Empty;
    }

    public static void Click(string idMso)
    {
      Microsoft.Office.Core.CommandBars commandBars = null;
      try
      {
        commandBars = ExcelApp.CommandBars;
        Click(commandBars, idMso);
      }
      catch (Exception)
      { }
      finally
      {
        if (commandBars != null)
          Common.adxUtils.ReleaseComObject(commandBars);
        commandBars = null;
      }
    }

    public static void Click(Microsoft.Office.Core.CommandBars commandBars, string idMso)
    {
      try
      {
        // Runs the built-in command; failures are silently ignored, so callers get no signal that
        // nothing happened.
        commandBars.GetType().InvokeMember("ExecuteMso", BindingFlags.InvokeMethod, null, commandBars, new object[] { idMso });
      }
      catch (Exception) { ;}
    }

    public static bool GetEnabled(string idMso)
    {
      Microsoft.Office.Core.CommandBars commandBars = null;
      try
      {
        commandBars = ExcelApp.CommandBars;
        return GetEnabled(commandBars, idMso);
      }
      catch (Exception)
      { }
      finally
      {
        if (commandBars != null)
          Common.adxUtils.ReleaseComObject(commandBars);
        commandBars = null;
      }
      // Failing to fetch CommandBars also reports enabled.
      return true;
    }

    public static bool GetEnabled(Microsoft.Office.Core.CommandBars commandBars, string idMso)
    {
      try
      {
        // A null result reads as disabled, but any exception reads as enabled, so a failed query
        // reports true.
        object objEnabled = commandBars.GetType().InvokeMember("GetEnabledMso", BindingFlags.InvokeMethod, null, commandBars, new object[] { idMso });
        if (objEnabled == null)
          return false;
        else
          return Convert.ToBoolean(objEnabled);
      }
      catch (Exception) { ;}
      return true;
    }

    public static bool GetPressed(string idMso)
    {
      Microsoft.Office.Core.CommandBars commandBars = null;
      try
      {
        commandBars = ExcelApp.CommandBars;
        return GetPressed(commandBars, idMso);
      }
      catch (Exception)
      { }
      finally
      {
        if (commandBars != null)
          Common.adxUtils.ReleaseComObject(commandBars);
        commandBars = null;
      }
      // Failure here reports not pressed, as a null result does.
      return false;
    }

    public static bool GetPressed(Microsoft.Office.Core.CommandBars commandBars, string idMso)
    {
      try
      {
        object objPressed = commandBars.GetType().InvokeMember("GetPressedMso", BindingFlags.InvokeMethod, null, commandBars, new object[] { idMso });
        if (objPressed == null)
          return false;
        else
          return Convert.ToBoolean(objPressed);
      }
      catch (Exception) { ;}
      return false;
    }
    
    public static void TryToHideRibbon() 
    {
      // The saved flag is set only after HideRibbon actually minimizes, so the ribbon is collapsed
      // automatically once and later calls return here.
      if (Settings.Default.FristRibbonMinimized)
        return;
      HideRibbon();
    }
    public static void HideRibbon()
    {
      Microsoft.Office.Core.CommandBars commandBars = null;
      Microsoft.Office.Core.CommandBar ribbonBar = null;
      try
      {
        commandBars = ExcelApp.CommandBars;        
        // Looked up by name in the command bar collection; a missing bar ends the method without
        // changes.
        ribbonBar = commandBars["Ribbon"];
        if (ribbonBar == null)
          return;
        // A ribbon lower than 70 DPI-scaled pixels counts as already minimized; returning here
        // leaves the saved flag unset.
        if (ribbonBar.Height < Common.DPIUtils.GetSizeFromDpiInt(70))
          return;

        // MinimizeRibbon toggles the state, which is why both helpers check the current height
        // before running it.
        commandBars.ExecuteMso("MinimizeRibbon");
        Settings.Default.FristRibbonMinimized = true;
        // Reached only if the toggle did not throw; a failure skips saving, and TryToHideRibbon
        // will try again on a later call.
        Settings.Default.Save();
      }
      catch (Exception)
      { }
      finally
      {
        if (commandBars != null)
          Common.adxUtils.ReleaseComObject(commandBars);
        commandBars = null;

        // Both COM objects are released whether the method returns early, finishes or throws.
        if (ribbonBar != null)
          Common.adxUtils.ReleaseComObject(ribbonBar);
        ribbonBar = null;
      }
    }

    public static void ShowRibbon() 
    {
      Microsoft.Office.Core.CommandBars commandBars = null;
      Microsoft.Office.Core.CommandBar ribbonBar = null;
      try
      {
        commandBars = ExcelApp.CommandBars;
        ribbonBar = commandBars["Ribbon"];
        if (ribbonBar == null)
          return;
        // At exactly the threshold neither HideRibbon nor ShowRibbon returns early, so each would
        // toggle the ribbon.
        if (ribbonBar.Height > Common.DPIUtils.GetSizeFromDpiInt(70))
          return;

        commandBars.ExecuteMso("MinimizeRibbon");
      }
      catch (Exception)
      { }
      finally
      {
        if (commandBars != null)
          Common.adxUtils.ReleaseComObject(commandBars);
        commandBars = null;

        if (ribbonBar != null)
          Common.adxUtils.ReleaseComObject(ribbonBar);
        ribbonBar = null;
      }
    }
  }
}
