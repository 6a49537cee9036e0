/*
 * Draws and runs a borderless, top-most drop-down palette for a ToolbarColorButton: a 10 × 6 grid
 * of theme colors, one row of 10 standard colors and a "More Colors..." button, all painted by
 * hand. The constructor sets the window style, then setSize computes the form size and
 * initControlRectangles stacks the section and per-cell rectangles that both OnPaint and the mouse
 * handlers use. Mouse moves update hover indexes whose setters invalidate only the affected cells.
 * A click sets CurrentColor, asks ParentControl to close the popup and raises ColorSelected or
 * MoreColorsClicked.
 */
namespace AddinExpress.AddIns.xlSmartToolbar 
{
    using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;

    using AddinExpress.AddIns.Common;
	using AddinExpress.AddIns.Common.WinForms;
	using AddinExpress.AddIns.Common.XL;

    using Excel = Microsoft.Office.Interop.Excel;
	using Microsoft.Office.Core;

	using AddinExpress.MSO;

	/// <summary>Represents the Smart Toolbar color picker drop-down form.</summary>
	public class ToolbarColorPickerPopup : EXForm
	{
		/// <summary>
		/// Fixed English texts drawn as the two section captions and the button label.
		/// </summary>
		private static string themeColorsTitle = "Theme Colors";
		private static string standardColorsTitle = "Standard Colors";
		private static string moreColorsTitle = "More Colors...";

		/// <summary>
		/// The theme grid is 10 columns by 6 rows, so 60 cells; the standard row reuses the column
		/// count, giving 10 cells.
		/// </summary>
		private static int defaultColumnsCount = 10;
		private static int defaultRowsCount = 6;

		/// <summary>
		/// Sizes below are unscaled pixels; box, caption and button sizes go through
		/// DPIUtils.GetSizeFromDpiInt, while the border width is used unscaled and counted twice
		/// per side.
		/// </summary>
		private static int defaultBordersWidth = 1;
		private static int defaultButtonsHeight = 24;
		private static int defaultCaptionsHeight = 23;

		/// <summary>
		/// Vertical padding above and below each color section; paintColorBox also uses its scaled
		/// value as the horizontal inset of each box inside its cell.
		/// </summary>
		private static int defaultColorButtonsMargins = 2;
		/// <summary>
		/// Extra vertical gap between the first theme row and the remaining five rows.
		/// </summary>
		private static int defaultColorButtonsFirstRowIndent = 5;

		private static int defaultColorButtonsWidth = 17;
		private static int defaultColorButtonsHeight = 13;
		/// <summary>
		/// Left indent of the caption titles and of the More Colors icon.
		/// </summary>
		private static int defaultColorButtonsHorizontalIndent = 4;

		/// <summary>
		/// Left indent of the More Colors label, leaving room for the icon drawn before it.
		/// </summary>
		private static int defaultButtonTextIndent = 29;

		/// <summary>
		/// One-pixel frame around the whole popup.
		/// </summary>
		private static Color styleBorderColor = System.Drawing.Color.FromArgb(198, 198, 198);

		private static Color styleButtonsBackground = System.Drawing.Color.White;
		/// <summary>
		/// Fill of the More Colors button while the mouse is over it.
		/// </summary>
		private static Color styleButtonsHighlightedColor = System.Drawing.Color.FromArgb(211, 240, 224);
		private static Color styleButtonsFontColor = System.Drawing.Color.FromArgb(94, 94, 94);

		/// <summary>
		/// Thin lines around plain boxes and along the top of the More Colors button.
		/// </summary>
		private static Color styleColorBoxBordersColor = System.Drawing.Color.FromArgb(231, 230, 230);
		/// <summary>
		/// Outer frame of a hovered box; it takes precedence over the selected color when a box is
		/// both hovered and selected.
		/// </summary>
		private static Color styleColorBoxHighlightedColor = System.Drawing.Color.FromArgb(242, 148, 54);
		private static Color styleColorBoxSelectedColor = System.Drawing.Color.FromArgb(229, 72, 16);
		/// <summary>
		/// Inner frame drawn one pixel inside the outer frame of hovered and selected boxes.
		/// </summary>
		private static Color styleColorBoxInnerBorderColor = System.Drawing.Color.FromArgb(255, 226, 148);

		private static Color styleColorsCaptionBackground = System.Drawing.Color.FromArgb(238, 238, 238);

		/// <summary>Reference to this parent control.</summary>
		public ToolbarColorButton ParentControl;

		/// <summary>
		/// Backing delegates for the two events; null while nobody is subscribed, so each raise
		/// site checks them first.
		/// </summary>
		private EventHandler _MoreColorsClicked;
		private EventHandler _ColorSelected;

		/// <summary>
		/// Area inside the frame, inset by two border widths on each side; the section rectangles
		/// below are stacked in it from top to bottom.
		/// </summary>
		Rectangle rectContent;
		
		Rectangle rectThemeColorsCaption;
		Rectangle rectThemeColors;

		Rectangle rectStandardColorsCaption;
		Rectangle rectStandardColors;

		Rectangle rectMoreColorsButton;

		/// <summary>
		/// Per-cell rectangles in row-major order, so a list index equals the color array index
		/// (theme index = row × 10 + column).
		/// </summary>
		List<Rectangle> rectsThemeColors;
		List<Rectangle> rectsStandardColors;

		/// <summary>
		/// Hover state of the More Colors button; set it through mouseOverMoreColorsButton so the
		/// button repaints.
		/// </summary>
		private bool _mouseOverMoreColorsButton = false;

		/// <summary>The 'MoreColors' event occurs when the user clicks the "More Colors..." button in the popup.</summary>
		public event EventHandler MoreColorsClicked
		{
			add { _MoreColorsClicked += value; }
			remove { _MoreColorsClicked -= value; }
		}

		/// <summary>The 'ColorSelected' event occurs when the user selects a color.</summary>
		public event EventHandler ColorSelected
		{
			add { _ColorSelected += value; }
			remove { _ColorSelected -= value; }
		}

		/// <summary>Gets or sets the currently highlighted color.</summary>
		public Color CurrentColor { get; set; }

		/// <summary>Gets or sets the collection of colors used by palette.</summary>
		public Color[] ThemeColors { get; set; }

		/// <summary>Gets or sets the collection of standard colors used by palette.</summary>
		public Color[] StandardColors { get; set; }


		// Initializes a new instance of the ToolbarColorPickerPopup class.
		public ToolbarColorPickerPopup() : base()
		{
			// Define the form's font
			this.Font = new System.Drawing.Font("Segoe UI", 9F, 
							System.Drawing.FontStyle.Regular);
			
			// The border.
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			
			// Do not include this form in the task bar.
			this.ShowInTaskbar = false;
			
			// Do not show the icon in the title bar.
			this.ShowIcon = false;

			// Always stays on top of other windows.
			this.TopMost = true;

			// Set the starting position manually.
			this.StartPosition = FormStartPosition.Manual;

			// Necessary to receive keyboard events
			this.KeyPreview = true;

			// Specifies that the control should not be selectable.
			this.SetStyle(ControlStyles.Selectable, false);

			// Specifies that the control redraws its surface using a secondary buffer
			this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint |
                        System.Windows.Forms.ControlStyles.AllPaintingInWmPaint |
                        System.Windows.Forms.ControlStyles.DoubleBuffer |
                        System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);

			// Every part is painted by hand, so the whole surface is repainted when the size
			// changes.
			this.ResizeRedraw = true;
			// Layout depends only on the size constants and DPI scaling, not on the palette, so it
			// can be built before the colors are loaded.
			this.setSize();

			// Theme colors
			this.ThemeColors = ExcelThemeColorHelper.GetThemeColors();

			// Standard colors
			this.StandardColors = ExcelThemeColorHelper.DefaultStandardColors;
		}

		/// <summary>
		/// Computes the form size, then builds the layout rectangles; the height formula must equal
		/// the sum of the sections stacked by initControlRectangles. If the scaled sizes equal the
		/// unscaled ones, w = 4 + 10 × 17 = 174 and h = 4 + 8 + 24 + 2 × 23 + 13 × 7 + 5 = 178,
		/// leaving a content height of 174 = 23 + 87 + 23 + 17 + 24.
		/// </summary>
		private void setSize()
		{
			// Size of the color buttons
			int colorButtonWidth = DPIUtils.GetSizeFromDpiInt(defaultColorButtonsWidth);
			// The height counts the cell height seven times: six theme rows plus the single
			// standard row. The four margins are the top and bottom padding of both color
			// sections.
			int colorButtonHeight = DPIUtils.GetSizeFromDpiInt(defaultColorButtonsHeight);

			// Calculate control width based on location of color buttons
			int w = defaultBordersWidth * 4 + defaultColumnsCount * colorButtonWidth;

			// Calculate control height for specified settings
			int h = defaultBordersWidth * 4 + defaultColorButtonsMargins * 4 + 
				DPIUtils.GetSizeFromDpiInt(defaultButtonsHeight) + DPIUtils.GetSizeFromDpiInt(defaultCaptionsHeight) * 2 + 
				colorButtonHeight * (defaultRowsCount + 1) + 
			    defaultColorButtonsFirstRowIndent;

			// Resize the control to calculated size
			this.Size = new System.Drawing.Size(w, h);

			// Init the control rectangles
			this.initControlRectangles();
		}

        /// <summary>
        /// Answers WM_MOUSEACTIVATE with MA_NOACTIVATE, so a click on the popup still arrives as a
        /// mouse message but does not activate this window. Every other message gets the default
        /// handling.
        /// </summary>
        protected override void DefWndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 0x21 : // WM_MOUSEACTIVATE
                    m.Result = (IntPtr)0x3; // MA_NOACTIVATE
                    break;
                default:
                    base.DefWndProc(ref m);
                    break;
            }
        }

		// Initialize the rectangles for the various controls of this popup.
		private void initControlRectangles()
		{
			// Sections are laid out in order: theme caption, theme grid, standard caption,
			// standard row, More Colors button, each starting at the previous one's Bottom.
			int colorButtonWidth = DPIUtils.GetSizeFromDpiInt(defaultColorButtonsWidth);
			int colorButtonHeight = DPIUtils.GetSizeFromDpiInt(defaultColorButtonsHeight);

			// Content rectangle
			this.rectContent = new Rectangle(defaultBordersWidth * 2, defaultBordersWidth * 2,
				this.Width - defaultBordersWidth * 4, this.Height - defaultBordersWidth * 4);

			// Theme colors caption rectangle
			this.rectThemeColorsCaption = new Rectangle(rectContent.X, rectContent.Y, rectContent.Width, 
				DPIUtils.GetSizeFromDpiInt(defaultCaptionsHeight));

			// Theme colors rectangle
			this.rectThemeColors = new Rectangle(rectContent.X, rectThemeColorsCaption.Bottom, rectContent.Width, 
				colorButtonHeight * defaultRowsCount + defaultColorButtonsMargins * 2 + defaultColorButtonsFirstRowIndent);

			// Standard colors caption rectangle
			this.rectStandardColorsCaption = new Rectangle(rectContent.X, rectThemeColors.Bottom, rectContent.Width, 
				DPIUtils.GetSizeFromDpiInt(defaultCaptionsHeight));

			// Standard colors rectangle
			this.rectStandardColors = new Rectangle(rectContent.X, rectStandardColorsCaption.Bottom, 
				rectContent.Width, colorButtonHeight + defaultColorButtonsMargins * 2);

			// More colors button rectangle
			this.rectMoreColorsButton = new Rectangle(this.rectContent.X, rectStandardColors.Bottom, rectContent.Width, 
				DPIUtils.GetSizeFromDpiInt(defaultButtonsHeight));			
		
			// And all given color boxes rectangles
			this.rectsThemeColors = this.getThemeColorsRects();
			// Recomputed from scratch on every call; setSize is the only caller.
			this.rectsStandardColors = this.getStandardColorsRects();
		}

		// Calculates rectangles for the theme colors.
		private List<Rectangle> getThemeColorsRects()
		{
			// Builds the 60 theme cells row by row. Cells in a row touch with no gap, so the
			// visible spacing comes only from paintColorBox's horizontal inset.
			Rectangle rectColors = this.rectThemeColors;
			
			List<Rectangle> rects = new List<Rectangle>();

			int x = rectColors.X;
			// Starts below the section's top padding; this margin is unscaled, unlike the inset
			// used in paintColorBox.
			int y = rectColors.Y + defaultColorButtonsMargins;
			int cw = DPIUtils.GetSizeFromDpiInt(defaultColorButtonsWidth);
			int ch = DPIUtils.GetSizeFromDpiInt(defaultColorButtonsHeight);

			for(int i = 0; i < defaultRowsCount; i++) 
			{
				for(int j = 0; j < defaultColumnsCount; j++) 
				{
					Rectangle rectColor = new Rectangle(x, y, cw, ch);
					rects.Add(rectColor);
					x += rectColor.Width;
				}

				// The extra indent is added only after row 0; with 13-pixel cells the rows start
				// 2, 20, 33, 46, 59 and 72 pixels below the section top, and row 5 ends at 85 of
				// the 87-pixel section.
				if (i == 0) 
				{
					y += ch + defaultColorButtonsFirstRowIndent;
				}
				else 
				{
					y += ch;
				}
				// Back to the left edge for the next row.
				x = rectColors.X;
			}	

			return rects;			
		}

		// Calculates rectangles for the standard colors.
		private List<Rectangle> getStandardColorsRects()
		{
			// Builds one row of 10 cells in the same way as the first theme row.
			Rectangle rectColors = this.rectStandardColors;

			List<Rectangle> rects = new List<Rectangle>();
			
			int x = rectColors.X;
			int y = rectColors.Y + defaultColorButtonsMargins;
			int cw = DPIUtils.GetSizeFromDpiInt(defaultColorButtonsWidth);
			int ch = DPIUtils.GetSizeFromDpiInt(defaultColorButtonsHeight);

			for (int i = 0; i < defaultColumnsCount; i++) 
			{
				Rectangle rectColor = new Rectangle(x, y, cw, ch);
				rects.Add(rectColor);
				x += rectColor.Width;
			}

			return rects;
		}

		// Paints a color box
		private void paintColorBox(Graphics g, Color color, Rectangle rect, bool selected, bool highlighted, bool topBorder, bool bottomBorder)
		{
			// Fills the color inset horizontally by the scaled margin but at full cell height, so
			// neighbours in a row show a gap while boxes stacked vertically touch.
			int margins = DPIUtils.GetSizeFromDpiInt(defaultColorButtonsMargins);

			Rectangle boxRect = new Rectangle(rect.X + margins, rect.Y, rect.Width - margins * 2, rect.Height);
			SolidBrush brush = new SolidBrush(color);

			g.FillRectangle(brush, boxRect);
			brush.Dispose(); brush = null;

			// Hovered or selected boxes get a double frame, with the outer color chosen by state
			// and a light inner border, instead of the gray outline.
			if (highlighted || selected) 
			{
				Rectangle innerBorderRect = new Rectangle(boxRect.X + 1, boxRect.Y + 1, boxRect.Width - 2, boxRect.Height - 2);

				ControlPaint.DrawBorder(g, boxRect, highlighted ? styleColorBoxHighlightedColor : styleColorBoxSelectedColor, ButtonBorderStyle.Solid);
				ControlPaint.DrawBorder(g, innerBorderRect, styleColorBoxInnerBorderColor, ButtonBorderStyle.Solid);
			}
			else 
			{
				// Plain boxes always get side lines; top and bottom lines are drawn only on
				// request, so a column of touching boxes shares one outline instead of doubled
				// lines.
				Pen borderPen = new Pen(styleColorBoxBordersColor, 1);
				
				// Draw top border
				if (topBorder) 
				{	
					g.DrawLine(borderPen, new Point(boxRect.X, boxRect.Y), new Point(boxRect.X + boxRect.Width - 1, boxRect.Y));
				}

				// Left border
				g.DrawLine(borderPen, new Point(boxRect.X, boxRect.Y), new Point(boxRect.X, boxRect.Y + boxRect.Height - 1));
				
				// Right border
				g.DrawLine(borderPen, 
					new Point(boxRect.X + boxRect.Width - 1, boxRect.Y), new Point(boxRect.X + boxRect.Width - 1, boxRect.Y + boxRect.Height - 1));
				
				// Draw bottom border
				if (bottomBorder) 
				{
					g.DrawLine(borderPen, 
                        new Point(boxRect.X, boxRect.Y + boxRect.Height - 1), new Point(boxRect.X + boxRect.Width - 1, boxRect.Y + boxRect.Height - 1));
				}
				borderPen.Dispose(); borderPen = null;
			}
		}

		// Paints theme colors caption
		private void paintThemeColorsCaption(Graphics g)
		{
			// Fills the caption strip and draws the bold title left-aligned after the scaled
			// indent and centered vertically.
			Rectangle rectCaption = this.rectThemeColorsCaption;

			SolidBrush solidBrush = new SolidBrush(styleColorsCaptionBackground);
			g.FillRectangle(solidBrush, rectCaption);
			solidBrush.Dispose(); solidBrush = null;

			int indent = DPIUtils.GetSizeFromDpiInt(defaultColorButtonsHorizontalIndent);
			Rectangle titleRect = new Rectangle(rectCaption.X + indent, rectCaption.Y, rectCaption.Width - indent, rectCaption.Height);
			
			SolidBrush fontBrush = new SolidBrush(styleButtonsFontColor);
			StringFormat titleFormat = new StringFormat();
			titleFormat.Alignment = StringAlignment.Near;
			titleFormat.LineAlignment = StringAlignment.Center;

			// A bold copy of the form font is created on each paint and disposed right after
			// drawing.
			System.Drawing.Font font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
			
			g.DrawString(themeColorsTitle, font, fontBrush, titleRect, titleFormat);
			font.Dispose(); font = null;

			fontBrush.Dispose(); fontBrush = null;
			titleFormat.Dispose(); titleFormat = null;
		}
		
		// Paints the theme colors
		private void paintThemeColors(Graphics g)
		{
			// Loops over the 60 cell rectangles and reads ThemeColors by the same index, so
			// ThemeColors needs at least 60 entries.
			int count = this.rectsThemeColors.Count;
			int row = 0;
			int column = 0;

			// Row 0 is fully outlined because the indent sets it apart. Rows 1–5 form one strip
			// per column: row 1 draws the top line, row 5 the bottom line, and rows 2–4 only the
			// sides.
			for (int i = 0; i < count; i++) 
			{
				// Selection is a Color.Equals match with CurrentColor, which also compares whether
				// a color is a named color or a plain ARGB value, so equal ARGB values can fail to
				// match.
				Color color = ThemeColors[i];
				
				// Is it current selected color?
				bool selected = (color.Equals(CurrentColor));

				// Is the mouse hover that button?
				bool highlighted = (i == this.mouseOverThemeColorIndex);
				
				// Paint the color box
				this.paintColorBox(g, color, this.rectsThemeColors[i], selected, highlighted, row <= 1, row == 0 || row == defaultRowsCount - 1);

				// Determine row and column of the button
				column++;
				// Row and column follow the row-major cell order: after column 9 the column wraps
				// to 0 and the row increments.
				if (column == defaultColumnsCount)	// Next row, reset column
				{	
					column = 0;
					row++;
				}
			}
		}

		// Paints standard colors caption
		private void paintStandardColorsCaption(Graphics g)
		{
			// Same layout as the theme caption, with the standard colors title.
			Rectangle rectCaption = this.rectStandardColorsCaption;

			SolidBrush solidBrush = new SolidBrush(styleColorsCaptionBackground);
			g.FillRectangle(solidBrush, rectCaption);
			solidBrush.Dispose(); solidBrush = null;

			int indent = DPIUtils.GetSizeFromDpiInt(defaultColorButtonsHorizontalIndent);
			Rectangle titleRect = new Rectangle(rectCaption.X + indent, rectCaption.Y, rectCaption.Width - indent, rectCaption.Height);
			
			SolidBrush fontBrush = new SolidBrush(styleButtonsFontColor);
			StringFormat titleFormat = new StringFormat();
			titleFormat.Alignment = StringAlignment.Near;
			titleFormat.LineAlignment = StringAlignment.Center;

			System.Drawing.Font font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
			
			g.DrawString(standardColorsTitle, font, fontBrush, titleRect, titleFormat);
			font.Dispose(); font = null;

			fontBrush.Dispose(); fontBrush = null;
			titleFormat.Dispose(); titleFormat = null;
		}

		// Paints the standard colors
		private void paintStandardColors(Graphics g)
		{
			// Each standard box stands alone, so both top and bottom lines are drawn.
			// StandardColors needs at least 10 entries because it is read by cell index.
			int count = this.rectsStandardColors.Count;
			for (int i = 0; i < count; i++) 
			{
				Color color = StandardColors[i];
				
				// Is it current selected color?
				bool selected = (color.Equals(CurrentColor));

				// Is the mouse hover that button?
				bool highlighted = (i == this.mouseOverStandardColorIndex);
				
				// Paint the color box
				this.paintColorBox(g, color, this.rectsStandardColors[i], selected, highlighted, true, true);
			}
		}

		/// <summary>
		/// Asks CommandBars.GetImageMso, called late-bound through reflection, for the built-in
		/// "FontShadingColorMoreColorsDialog" image at 16 × 16 and converts the returned
		/// IPictureDisp to an Image. Any exception is swallowed and yields null, and the button is
		/// then painted without an icon. The caller disposes the returned image.
		/// </summary>
		private System.Drawing.Image getMoreColorsImage()
		{
			CommandBars cbs = null;
			object oImage = null;
			System.Drawing.Image result = null;

			try 
			{
				cbs = ((Microsoft.Office.Interop.Excel._Application)AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.excelApp).CommandBars;
				
				oImage = cbs.GetType().InvokeMember("GetImageMSO", System.Reflection.BindingFlags.InvokeMethod, 
											null, cbs, new object[] { "FontShadingColorMoreColorsDialog", 16, 16 });
				// A null picture returns early; the finally block still releases CommandBars.
				if (oImage == null)	{ return null; }

				result = IPictureDispConverter.ConvertPixelByPixel((IPictureDisp)oImage);
				System.Diagnostics.Debug.Assert(result != null, "Image is null.");
			}
			catch (Exception) {}
			finally 
			{				
				// The image is a copy, so the picture is released along with CommandBars.
				if (oImage != null) { adxUtils.ReleaseComObject(oImage); }
				oImage = null;
				if (cbs != null) { adxUtils.ReleaseComObject(cbs); }
				cbs = null;
			}

			return result;
		}

		// Paints the "More colors..." button
		private void paintMoreColorsButton(Graphics g)
		{
			// The icon is fetched again on each repaint of this button, which includes each hover
			// change because the hover setter invalidates the button.
			Rectangle rectButton = this.rectMoreColorsButton;

			Color color = styleButtonsBackground;
			if (this.mouseOverMoreColorsButton) { color = styleButtonsHighlightedColor; }
			SolidBrush solidBrush = new SolidBrush(color);
			g.FillRectangle(solidBrush, rectButton);
			solidBrush.Dispose(); solidBrush = null;
			
			Pen borderPen = new Pen(styleColorBoxBordersColor, 1);
			g.DrawLine(borderPen, new Point(rectButton.X, rectButton.Y), 
				new Point(rectButton.X + rectButton.Width, rectButton.Y));
			borderPen.Dispose(); borderPen = null;

			// The label starts after the scaled 29-pixel indent, to the right of the icon.
			int indent = DPIUtils.GetSizeFromDpiInt(defaultButtonTextIndent);
			Rectangle textRect = new Rectangle(rectButton.X + indent, rectButton.Y + 1, rectButton.Width - indent, rectButton.Height - 1);

			SolidBrush fontBrush = new SolidBrush(styleButtonsFontColor);
			StringFormat textFormat = new StringFormat();
			textFormat.Alignment = StringAlignment.Near;
			textFormat.LineAlignment = StringAlignment.Center;

			g.DrawString(moreColorsTitle, this.Font, fontBrush, textRect, textFormat);
			fontBrush.Dispose(); fontBrush = null;
			textFormat.Dispose(); textFormat = null;

			System.Drawing.Image moreColorsImage = this.getMoreColorsImage();
			if (moreColorsImage != null) 
			{
				// The icon is scaled for DPI and centered vertically, one pixel lower. For
				// example, a 24-pixel button and a 16-pixel icon give a top offset of (24 − 16) /
				// 2 + 1 = 5.
				Size size = new Size(DPIUtils.GetSizeFromDpiInt(moreColorsImage.Width), DPIUtils.GetSizeFromDpiInt(moreColorsImage.Height));
				Rectangle rectImage = new Rectangle(
						rectButton.X + defaultColorButtonsHorizontalIndent,
						rectButton.Y + (rectButton.Height - size.Height) / 2 + 1,
						size.Width, size.Height - 1);
				g.DrawImage(moreColorsImage, rectImage);
				// The image is created anew on each paint, so it is disposed here.
				moreColorsImage.Dispose(); moreColorsImage = null;
			}
		}

        /// <summary>
        /// Fills the whole client area with white and draws the frame first, then paints each
        /// section in layout order, each filling its own rectangle.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, Width, Height);
            SolidBrush solidBrush = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(solidBrush, rect);
            solidBrush.Dispose(); solidBrush = null;
            ControlPaint.DrawBorder(e.Graphics, rect, styleBorderColor, ButtonBorderStyle.Solid);

            this.paintThemeColorsCaption(e.Graphics);
            this.paintThemeColors(e.Graphics);

            this.paintStandardColorsCaption(e.Graphics);
            this.paintStandardColors(e.Graphics);

            this.paintMoreColorsButton(e.Graphics);
        }

		// It is "true" when mouse is over MoreColors button of this popup
		private bool mouseOverMoreColorsButton
		{
			get { return _mouseOverMoreColorsButton; }
			set 
			{
				// Only a real change repaints, and only the button's rectangle is invalidated.
				if (_mouseOverMoreColorsButton == value) { return; }
				
				_mouseOverMoreColorsButton = value;
				this.Invalidate(this.rectMoreColorsButton);
			}
		}

		// Index of the mouse hover color box in the standard colors collection
		private int mouseOverStandardColorIndex
		{
			get { return _mouseOverStandardColorIndex; }
			set 
			{
				// Skipping unchanged values avoids a repaint on every mouse move within the same
				// box.
				if (_mouseOverStandardColorIndex == value) { return; }

				// Both the old and the new cell are invalidated, so the old highlight is erased
				// and the new one drawn; -1 means no box and invalidates nothing.
				int oldIndex = _mouseOverStandardColorIndex;
				_mouseOverStandardColorIndex = value;
				
				if (oldIndex != -1) { this.Invalidate(rectsStandardColors[oldIndex]); }
				if (_mouseOverStandardColorIndex != -1) { this.Invalidate(rectsStandardColors[_mouseOverStandardColorIndex]); }
			}
		}

		/// <summary>
		/// -1 means no standard box is under the mouse.
		/// </summary>
		private int _mouseOverStandardColorIndex = -1;

		// Index of the mouse hover color box in the theme colors collection
		private int mouseOverThemeColorIndex
		{
			get { return _mouseOverThemeColorIndex; }
			set 
			{
				if (_mouseOverThemeColorIndex == value) { return; }

				// Same pattern as the standard index: the old and new theme cells are invalidated
				// and -1 is skipped.
				int oldIndex = _mouseOverThemeColorIndex;
				_mouseOverThemeColorIndex = value;
				
				if (oldIndex != -1) { this.Invalidate(rectsThemeColors[oldIndex]); }
				if (_mouseOverThemeColorIndex != -1) { this.Invalidate(rectsThemeColors[_mouseOverThemeColorIndex]); }
			}
		}

		/// <summary>
		/// -1 means no theme box is under the mouse.
		/// </summary>
		private int _mouseOverThemeColorIndex = -1;
		
		//
		// Mouse events
		//
		
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			
			// Clicks are ignored while ParentControl is unset, since each action closes the popup
			// through it.
			if (this.ParentControl == null) { return; }

			// The button is tested first; the popup closes before MoreColorsClicked is raised, and
			// CurrentColor stays unchanged.
			if (this.rectMoreColorsButton.Contains(e.Location)) 
			{
				this.ParentControl.ClosePopup();

				if (_MoreColorsClicked != null) 
				{
					_MoreColorsClicked(this, new EventArgs());
				}

				return;
			}

			// The section is checked before the cells are scanned; a click in the padding or in
			// the gap after row 0 hits no cell and does nothing.
			if (this.rectThemeColors.Contains(e.Location)) 
			{
				foreach(System.Drawing.Rectangle rect in rectsThemeColors) 
				{
					// The cell rectangles are all distinct, so IndexOf gives the cell's position.
					// CurrentColor is set before closing and raising the event, so handlers can
					// read the chosen color.
					if (rect.Contains(e.Location)) 
					{
						// Get the index
						int index = this.rectsThemeColors.IndexOf(rect);
						
						// Get the selected color
						this.CurrentColor = ThemeColors[index];
						
						// Close this popup
						this.ParentControl.ClosePopup();

						//Raise the 'Color select' event
						if (_ColorSelected != null) 
						{
							_ColorSelected(this, new EventArgs());
						}

						return;
					}
				}
			}

			// Same handling for the single standard row.
			if (this.rectStandardColors.Contains(e.Location)) 
			{
				foreach(System.Drawing.Rectangle rect in rectsStandardColors) 
				{
					if (rect.Contains(e.Location)) 
					{
						// Get the index
						int index = this.rectsStandardColors.IndexOf(rect);
						
						// Get the selected color
						this.CurrentColor = StandardColors[index];
						
						// Close this popup
						this.ParentControl.ClosePopup();
						
						//Raise the 'Color select' event
						if (_ColorSelected != null) 
						{
							_ColorSelected(this, new EventArgs());
						}

						return;
					}
				}
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			// Clears every hover state so no highlight stays when the pointer leaves the popup.
			this.mouseOverMoreColorsButton = false;

			this.mouseOverStandardColorIndex = -1;
			this.mouseOverThemeColorIndex = -1;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			
			// The button takes priority: while over it, both color hovers are cleared and no cell
			// is tested.
			if (this.rectMoreColorsButton.Contains(e.Location)) 
			{
				this.mouseOverMoreColorsButton = true;
				
				this.mouseOverStandardColorIndex = -1;
				this.mouseOverThemeColorIndex = -1;
				return;
			}
			else 
			{
				this.mouseOverMoreColorsButton = false;
			}

			// found sets the hover index back to -1 whenever the pointer is outside the grid or in
			// a gap between cells; the standard row repeats the pattern below.
			bool found = false;
			if (this.rectThemeColors.Contains(e.Location)) 
			{
				foreach(System.Drawing.Rectangle rect in rectsThemeColors) 
				{
					if (rect.Contains(e.Location)) 
					{
						this.mouseOverThemeColorIndex = this.rectsThemeColors.IndexOf(rect);
						found = true;
						break;
					}
				}
			}

			if (!found) 
			{
				this.mouseOverThemeColorIndex = -1;
			}

			found = false;
			if (this.rectStandardColors.Contains(e.Location)) 
			{
				foreach(System.Drawing.Rectangle rect in rectsStandardColors) 
				{
					if (rect.Contains(e.Location)) 
					{
						this.mouseOverStandardColorIndex = this.rectsStandardColors.IndexOf(rect);
						found = true;
						break;
					}
				}
			}

			if (!found) 
			{
				this.mouseOverStandardColorIndex = -1;
			}
		}
	}
}
