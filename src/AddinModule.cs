using System;
using AddinExpress.MSO;
using AddinExpress.XL;

namespace AddinExpress.AddIns.xlSmartToolbar
{
    /// <summary>
    /// The add-in module that the host creates. It owns the application events and the ribbon tab,
    /// and leaves the add-in's work to the AddinManager.
    /// </summary>
    public class AddinModule : ADXAddinModule, Common.IMainModule
    {
        private ADXExcelAppEvents adxExcelEvents;
        private ADXRibbonTab adxRibbonTab;
        private AddinManager addinManager;

        public AddinModule()
        {
            adxExcelEvents = new ADXExcelAppEvents(GetContainer());
            adxRibbonTab = new ADXRibbonTab(GetContainer());
            adxRibbonTab.Caption = Localization.ui.ribbonTab;
            addinManager = new AddinManager(this);
            // The tab is handed over once the host is connected, as its caption depends on the
            // width of the host window.
            AddinInitialize += (sender, e) => addinManager.GetRibbonTab(adxRibbonTab);
        }

        public ADXExcelAppEvents GetEvents()
        {
            return adxExcelEvents;
        }

        public ADXAddinModule Instance
        {
            get { return this; }
        }

        public Microsoft.Office.Interop.Excel._Application ExcelApp
        {
            get { return HostApplication as Microsoft.Office.Interop.Excel._Application; }
        }
    }
}
