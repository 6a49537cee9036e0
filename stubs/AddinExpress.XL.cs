// Stand-in for the add-in framework's Excel part (AddinExpress.XL): the host's workbook and
// selection events, and task panes shown at an edge of the host's main window.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using AddinExpress.MSO;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.XL
{
    public delegate void ADXHostObject_EventHandler(object sender, object hostObj);
    public delegate void ADXSheetRange_EventHandler(object sender, object sheet, object range);

    public enum ADXExcelAllowedDropPositions { NotAllowed }
    public enum ADXExcelTaskPanePosition { Top = DockStyle.Top, Bottom = DockStyle.Bottom, Left = DockStyle.Left, Right = DockStyle.Right }
    public enum ADXRegionBorderStyle { None, ThinSingle }
    public enum ADXExcelSplitter { NotAllowed }

    public class ADXExcelAppEvents : Component
    {
        public ADXExcelAppEvents(IContainer container)
        {
            container.Add(this);
        }

        public event ADXHostObject_EventHandler NewWorkbook, WorkbookOpen;
        public event ADXSheetRange_EventHandler SheetSelectionChange;

        internal void Connect(Excel.Application app)
        {
            app.NewWorkbook += workbook => { if (NewWorkbook != null) NewWorkbook(this, workbook); };
            app.WorkbookOpen += workbook => { if (WorkbookOpen != null) WorkbookOpen(this, workbook); };
            app.SheetSelectionChange += (sheet, range) => { if (SheetSelectionChange != null) SheetSelectionChange(this, sheet, range); };
        }
    }

    public class ADXExcelTaskPane : UserControl
    {
    }

    /// <summary>One kind of task pane: its options and its single instance in the host window.</summary>
    public class ADXExcelTaskPanesCollectionItem
    {
        private Type paneType;

        public ADXExcelTaskPanesCollectionItem(Type paneType)
        {
            this.paneType = paneType;
        }

        /// <summary>
        /// Only Position and RegionBorder take effect in this stub, in ShowTaskPane. The other
        /// options are stored and ignored, whereas the framework applies them to the pane.
        /// </summary>
        public ADXExcelAllowedDropPositions AllowedDropPositions { get; set; }
        public bool IsDragDropAllowed { get; set; }
        public bool IsHiddenStateAllowed { get; set; }
        public ADXExcelTaskPanePosition Position { get; set; }
        public ADXRegionBorderStyle RegionBorder { get; set; }
        public bool RestoreFromMinimizedState { get; set; }
        public bool CloseButton { get; set; }
        public bool AlwaysShowHeader { get; set; }
        public int SplitterSize { get; set; }
        public ADXExcelSplitter Splitter { get; set; }
        public ADXExcelTaskPane TaskPaneInstance { get; private set; }

        public void ShowTaskPane()
        {
            if (TaskPaneInstance == null || TaskPaneInstance.IsDisposed)
            {
                TaskPaneInstance = (ADXExcelTaskPane)Activator.CreateInstance(paneType);
                TaskPaneInstance.Dock = (DockStyle)Position;
                TaskPaneInstance.BorderStyle = RegionBorder == ADXRegionBorderStyle.ThinSingle ? BorderStyle.FixedSingle : BorderStyle.None;
                ((Excel.Application)ADXAddinModule.CurrentInstance.HostApplication).MainWindow.Controls.Add(TaskPaneInstance);
            }
            TaskPaneInstance.Visible = true;
        }
    }
}
