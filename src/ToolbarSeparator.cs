/*
 * Paints a one-pixel-high horizontal divider, as wide as a default toolbar control scaled for DPI.
 */
namespace AddinExpress.AddIns.xlSmartToolbar 
{
	using System.Drawing;
    using AddinExpress.AddIns.Common;

	/// <summary>Represents the Smart Toolbar separator of controls</summary>
	public class ToolbarSeparator : ToolbarControl
	{
		public ToolbarSeparator() : base()
		{
			setDefaultSize();
		}
		
		public void setDefaultSize()
		{
            // The height stays one pixel; only the width follows the scaled default control width.
            Size = new System.Drawing.Size(DPIUtils.GetSizeFromDpiInt(Consts.ToolbarDefaultControlWidth), 1);
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
            Rectangle rect = new Rectangle(0, 0, this.Width, this.Height);
            // Fills with the toolbar background, then draws the separator color along the top row;
            // the brushes and pen are disposed right after use.
            Color backColor = Styles.BackgroundColor;
            SolidBrush brush = new SolidBrush(backColor);
            e.Graphics.FillRectangle(brush, rect);
			if (brush != null) { brush.Dispose(); }
			brush = null;

            SolidBrush lineBrush = new SolidBrush(Styles.SeparatorColor);
            Pen linePen = new Pen(lineBrush, 1);
            e.Graphics.DrawLine(linePen, new Point(rect.X, rect.Y), new Point(rect.X + rect.Width, rect.Y));
			if (linePen != null) { linePen.Dispose(); }
			linePen = null;
			if (lineBrush != null) { lineBrush.Dispose(); }
			lineBrush = null;
		}
	}
}
