/*
 * Builds the bottom toolbar pane from the controls AddinManager supplies and lays them out once in
 * a single row; UpdateControlStates later refreshes those same controls and their popups' controls
 * from the host.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AddinExpress.AddIns.Common;
using AddinExpress.XL;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.AddIns.xlSmartToolbar
{
    /// <summary>
    /// The task pane at the bottom of the host window that holds the toolbar, left to right.
    /// </summary>
    public class TaskPane : ADXExcelTaskPane
    {
        private List<ToolbarControl> controls;

        public TaskPane()
        {
            BackColor = Styles.BackgroundColor;
            controls = AddinManager.GetToolbarControls();
            // Spacing is scaled from 96 DPI: at 144 DPI an indent of 4 becomes 4 * 144 / 96 = 6.
            int indent = DPIUtils.GetSizeFromDpiInt(Consts.ToolbarDefaultIndent);
            int verticalIndent = DPIUtils.GetSizeFromDpiInt(Consts.ToolbarVerticalIndent);
            int x = indent, height = 0;
            // One indent precedes each control: widths 24 and 60 with indent 6 place them at x 6
            // and 36.
            foreach (ToolbarControl control in controls)
            {
                control.Location = new Point(x, verticalIndent);
                x += control.Width + indent;
                height = Math.Max(height, control.Height);
                Controls.Add(control);
            }
            // The pane is as tall as the tallest control plus one vertical indent above and below.
            Height = height + verticalIndent * 2;
        }

        /// <summary>
        /// Mirrors the host's command states and the selection's font on every control, the
        /// controls of the popups included.
        /// </summary>
        public void UpdateControlStates(CommandBars cmdBars)
        {
            object selection = null;
            Excel.Font font = null;
            string fontName = null;
            decimal fontSize = 0;
            // A failed read keeps whatever was read before it, and a selection that is not a Range
            // leaves null and 0; the controls receive these values as they are.
            try
            {
                selection = Common.XL.adxExcelUtils.Application.Selection;
                if (selection is Excel.Range)
                {
                    font = (selection as Excel.Range).Font;
                    fontName = Convert.ToString(font.Name);
                    fontSize = Convert.ToDecimal(font.Size);
                }
            }
            catch (Exception) { }
            finally
            {
                // Released in finally so the references are freed whether or not a read threw;
                // null is ignored.
                adxUtils.ReleaseComObject(selection);
                adxUtils.ReleaseComObject(font);
            }

            foreach (ToolbarControl control in controls)
            {
                List<ToolbarControl> all = new List<ToolbarControl> { control };
                if (control is ToolbarDropDown && (control as ToolbarDropDown).PopupForm != null)
                    all.AddRange((control as ToolbarDropDown).PopupForm.PopupControls);
                foreach (ToolbarControl item in all)
                {
                    item.UpdateState(cmdBars);
                    item.UpdateSelectionStates(fontName, fontSize);
                }
            }
        }
    }
}
