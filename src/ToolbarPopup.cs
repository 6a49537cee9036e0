using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.AddIns.Common;
using AddinExpress.AddIns.Common.WinForms;

namespace AddinExpress.AddIns.xlSmartToolbar 
{
	/// <summary>
	/// The borderless drop-down form of a ToolbarDropDown. It closes when one of its controls is
	/// clicked and on a click outside it.
	/// </summary>
	public class ToolbarPopup : EXForm
	{
		public List<ToolbarControl> PopupControls = new List<ToolbarControl>();
		private ToolbarDropDown parentControl;
		private ToolbarPopupHook hook;

		public ToolbarPopup() 
			: base()
		{
			this.FormBorderStyle = FormBorderStyle.None;
			this.ShowInTaskbar = false;
			this.TopMost = true;
			this.StartPosition = FormStartPosition.Manual;
			this.BackColor = Styles.BackgroundColor;
		}

		/// <summary>
		/// The controls are laid out on the first show only.
		/// </summary>
		public void ShowPopup(ToolbarDropDown parentControl, Point location)
		{
			if (this.Controls.Count == 0)
				this.layoutControls();
			this.parentControl = parentControl;
			this.Location = location;
			this.Show();
			parentControl.Invalidate();
			if (this.hook == null)
			{
				this.hook = new ToolbarPopupHook();
				this.hook.NeedCloseForm += new EventHandler<NeedCloseFormEventArgs>(this.onNeedCloseForm);
			}
			this.hook.TrackForm(this);
		}

		public void ClosePopup()
		{
			if (!this.Visible)
				return;
			this.hook.Dispose();
			this.Visible = false;
			this.parentControl.Invalidate();
		}

		private void onNeedCloseForm(object sender, NeedCloseFormEventArgs e)
		{
			// A click in the open list of a font box falls outside the form, and keeps it open.
			foreach (ToolbarControl control in this.PopupControls)
				if ((control is ToolbarFontDropDown && ((ToolbarFontDropDown)control).PopupOpened) ||
					(control is ToolbarFontSizeDropDown && ((ToolbarFontSizeDropDown)control).PopupOpened))
					return;
			this.ClosePopup();
		}

		/// <summary>
		/// Fills rows left to right in order. A long separator and a button that shows its text
		/// each take a row of their own, as wide as the widest row.
		/// </summary>
		private void layoutControls()
		{
			int indent = DPIUtils.GetSizeFromDpiInt(Consts.ToolbarDefaultIndent);
			int x = indent, y = indent, rowHeight = 0, width = 0;
			List<ToolbarControl> fullRows = new List<ToolbarControl>();
			foreach (ToolbarControl control in this.PopupControls)
			{
				if (control is ToolbarLongSeparator || (control is ToolbarButton && ((ToolbarButton)control).ShowText))
				{
					if (x > indent)
						y += rowHeight + indent;
					x = indent;
					rowHeight = 0;
					control.Location = new Point(indent, y);
					y += control.Height + indent;
					fullRows.Add(control);
				}
				else
				{
					control.Location = new Point(x, y);
					x += control.Width + indent;
					rowHeight = Math.Max(rowHeight, control.Height);
					width = Math.Max(width, x);
				}
				control.Click += (sender, e) => this.ClosePopup();
				this.Controls.Add(control);
			}
			if (x > indent)
				y += rowHeight + indent;
			foreach (ToolbarControl control in fullRows)
				control.Width = width - indent * 2;
			this.ClientSize = new Size(width, y);
		}
	}
}
