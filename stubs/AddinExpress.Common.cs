// Stand-in for the add-in framework's shared helpers (AddinExpress.AddIns.Common): the module
// interfaces, the task pane manager, DPI scaling, warnings, the help viewer (it prints the link),
// the about form and support mail, COM release, the Excel application helper and the base form.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using AddinExpress.XL;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.AddIns.Common
{
    public interface IModule
    {
    }

    public interface IMainModule
    {
        ADXExcelAppEvents GetEvents();
        ADXAddinModule Instance { get; }
    }

    /// <summary>Keeps one task pane item for each pane type.</summary>
    public class XlTaskPanesManager
    {
        private static XlTaskPanesManager instance = new XlTaskPanesManager();

        public Dictionary<Type, ADXExcelTaskPanesCollectionItem> FormsManager = new Dictionary<Type, ADXExcelTaskPanesCollectionItem>();

        public static XlTaskPanesManager GetInstance()
        {
            return instance;
        }

        /// <summary>Creates and configures the item of the pane type on the first call only.</summary>
        public static ADXExcelTaskPanesCollectionItem GetItem(Type paneType, Action<ADXExcelTaskPanesCollectionItem> configure)
        {
            ADXExcelTaskPanesCollectionItem item;
            if (!instance.FormsManager.TryGetValue(paneType, out item))
            {
                item = new ADXExcelTaskPanesCollectionItem(paneType);
                configure(item);
                instance.FormsManager.Add(paneType, item);
            }
            return item;
        }

        public static void Dispose()
        {
            foreach (ADXExcelTaskPanesCollectionItem item in instance.FormsManager.Values)
                if (item.TaskPaneInstance != null)
                    item.TaskPaneInstance.Dispose();
            instance.FormsManager.Clear();
        }
    }

    public static class DPIUtils
    {
        /// <summary>The screen's DPI; sizes are given at 96 DPI.</summary>
        public static int DPI { get; set; } = screenDpi();

        private static int screenDpi()
        {
            using (Control control = new Control())
            using (Graphics graphics = control.CreateGraphics())
                return (int)graphics.DpiX;
        }

        public static int GetSizeFromDpiInt(int size)
        {
            return size * DPI / 96;
        }

        /// <summary>Short tab names when the host window is narrower than 1024 scaled pixels.</summary>
        public static bool IsShortRibbonTabNames(IntPtr windowHandle)
        {
            Control window = Control.FromHandle(windowHandle);
            return window != null && window.Width < GetSizeFromDpiInt(1024);
        }
    }

    public static class Messages
    {
        public static void ShowWarning(string text, string caption)
        {
            Console.WriteLine("Warning: " + text);
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    public static class adxHtmlHelp
    {
        public static void ShowHelp(string link)
        {
            Console.WriteLine("Help: " + link);
        }
    }

    public class AdxThreadInfoProperties
    {
        public string ProductVersion, ProductName, ProductKeyPrefix, ProductHomePage, ProductBuyPage, HelpFilename, ProductProtKey;
    }

    /// <summary>The product's about form and support mail. It checks no key and makes none.</summary>
    public class AdxThreadInfo : IDisposable
    {
        private AdxThreadInfoProperties properties;

        public AdxThreadInfo(AdxThreadInfoProperties properties)
        {
            this.properties = properties;
        }

        public void ShowAboutForm(bool modal)
        {
            WinForms.EXForm form = new WinForms.EXForm { Text = "About " + properties.ProductName, AutoSize = true };
            form.Controls.Add(new Label { AutoSize = true, Padding = new Padding(20),
                Text = properties.ProductName + Environment.NewLine + "Version " + properties.ProductVersion + Environment.NewLine + properties.ProductHomePage });
            if (modal)
                form.ShowDialog();
            else
                form.Show();
        }

        public void ShowAboutFormFreeVersion(bool modal)
        {
            ShowAboutForm(modal);
        }

        public string GenerateSupportMail()
        {
            return "mailto:?subject=" + Uri.EscapeDataString(properties.ProductName + " " + properties.ProductVersion);
        }

        public void Dispose()
        {
        }
    }

    public static class adxUtils
    {
        /// <summary>Releases a COM object and leaves anything else alone.</summary>
        public static void ReleaseComObject(object obj)
        {
            if (obj != null && Marshal.IsComObject(obj))
                Marshal.ReleaseComObject(obj);
        }
    }
}

namespace AddinExpress.AddIns.Common.XL
{
    public enum ExcelVersion { NotSupported, Excel2007, Excel2010, Excel2013, Excel2016 }

    /// <summary>The host application of the current add-in module.</summary>
    public class adxExcelUtils
    {
        public static adxExcelUtils Application
        {
            get { return new adxExcelUtils(); }
        }

        public object excelApp
        {
            get { return ADXAddinModule.CurrentInstance.HostApplication; }
        }

        public object Selection
        {
            get { return ((Excel.Application)excelApp).Selection; }
        }

        public Excel.Workbook ActiveWorkbook
        {
            get { return ((Excel.Application)excelApp).ActiveWorkbook; }
        }

        /// <summary>Versions 12 (2007), 14, 15 and 16 are supported.</summary>
        public ExcelVersion appVersion
        {
            get
            {
                switch ((int)double.Parse(((Excel.Application)excelApp).Version, CultureInfo.InvariantCulture))
                {
                    case 12: return ExcelVersion.Excel2007;
                    case 14: return ExcelVersion.Excel2010;
                    case 15: return ExcelVersion.Excel2013;
                    case 16: return ExcelVersion.Excel2016;
                    default: return ExcelVersion.NotSupported;
                }
            }
        }
    }
}

namespace AddinExpress.AddIns.Common.WinForms
{
    public class EXForm : System.Windows.Forms.Form
    {
    }
}
