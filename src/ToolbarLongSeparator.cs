/*
 * A flat separator, one pixel high by default, that paints the style background and draws a single
 * line in the separator colour along its top edge.
 */
using System.Drawing;
using Microsoft.Office.Core;
using AddinExpress.AddIns.Common;
using AddinExpress.MSO;

namespace AddinExpress.AddIns.xlSmartToolbar 
{
	public class ToolbarLongSeparator : ToolbarControl
	{
		public ToolbarLongSeparator()
			: base() 
		{
			this.setDefaultSize();
		}

		public void setDefaultSize()
		{
			// The width is the DPI-scaled default control width, while the height stays at a fixed
			// 1 pixel regardless of DPI.
			this.Size = new System.Drawing.Size(DPIUtils.GetSizeFromDpiInt(Consts.ToolbarDefaultControlWidth), 1);
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			Rectangle r = new Rectangle(0, 0, this.Width, this.Height);
			Color backColor = this.Styles.BackgroundColor;
			SolidBrush backBrush = new SolidBrush(backColor);
			e.Graphics.FillRectangle(backBrush, r);
			if (backBrush != null)
				backBrush.Dispose();
			backBrush = null;
			SolidBrush lineBrush =  new SolidBrush(Styles.SeparatorColor);
			Pen linePen =  new Pen(lineBrush, 1);
			// The line runs along the top row from x 0 to Width, so any extra height shows only
			// the background colour.
			e.Graphics.DrawLine(linePen, new Point(r.X, r.Y), new Point(r.X + r.Width, r.Y));
			if (linePen != null)
				linePen.Dispose();
			linePen = null;
			if (lineBrush != null)
				lineBrush.Dispose();
			lineBrush = null;
		}
	}
}
