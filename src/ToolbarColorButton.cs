/*
 * A split toolbar button for choosing a colour. The left part shows the image with a swatch of the
 * current Color and raises the base click. The right arrow part opens a ToolbarColorPickerPopup
 * that is created once and reused, and a ToolbarPopupHook closes it through onNeedCloseForm. A
 * colour picked in the popup, or confirmed in Excel's Edit Color dialog through the workbook
 * palette, becomes Color and then raises the base click, so listeners read the new Color.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core;
using AddinExpress.AddIns.Common;
using AddinExpress.AddIns.Common.XL;
using AddinExpress.MSO;

namespace AddinExpress.AddIns.xlSmartToolbar 
{
	public class ToolbarColorButton : ToolbarControl
	{
		/// <summary>
		/// Null until the first ShowPopup, which creates it and wires its events once; later
		/// openings reuse the same form.
		/// </summary>
		public ToolbarColorPickerPopup PopupForm; 
		private Color color = Color.Empty;
		public Color Color
		{
			get { return color; }
			set 
			{ 
				if (color == value)
					return;
				color = value;
				this.Invalidate();
			}
		}
		/// <summary>
		/// Created on the first attachHook with its close event wired once; ClosePopup disposes it.
		/// </summary>
		private ToolbarPopupHook hook;
		/// <summary>
		/// Drives the pressed look of both halves in OnPaint; the setter repaints only on a real
		/// change.
		/// </summary>
		private bool popupOpened;
		public bool PopupOpened
		{
			get { return popupOpened; }
			set 
			{
				if (popupOpened == value)
					return;
				popupOpened = value;
				this.Invalidate();
			}
		}

		public ToolbarColorButton() 
			: base() 
		{
			this.defaultInit();
		}

		public ToolbarColorButton(string idMSO)
			: base()
		{
			this.IDMSO = idMSO;
			this.fillMSOProperties();
			this.defaultInit();
		}

		public ToolbarColorButton(CommandBars commandBars, string idMSO) 
			: base() 
		{
			this.IDMSO = idMSO;
			this.fillMSOProperties(commandBars);
			this.defaultInit();
		}

		private void defaultInit()
		{
			this.AllowPressed = false;
			this.setDefaultSize();
			this.Font = new Font("Segoe UI", 9, FontStyle.Regular);
		}

		public void setDefaultSize()
		{
			this.Size = new Size(DPIUtils.GetSizeFromDpiInt(Consts.ToolbarColorButtonWidth),DPIUtils.GetSizeFromDpiInt(Consts.ToolbarDefaultControlWidth));
		}

		/// <summary>
		/// The left part, which is the full width minus the DPI-scaled arrow width; e.g. a width of
		/// 40 with an arrow width of 12 gives x 0 to 28.
		/// </summary>
		private Rectangle mainButtonRect
		{
			get
			{
				int arrowWidth = DPIUtils.GetSizeFromDpiInt(Consts.ToolbarColorArrowWidth);
				return new Rectangle(0, 0, this.Width - arrowWidth, this.Height);
			}
		}

		/// <summary>
		/// The right strip beside mainButtonRect, starting at Width minus arrow width, so the two
		/// rectangles together cover the whole control.
		/// </summary>
		private Rectangle arrowButtonRect
		{
			get
			{
				int arrowWidth = DPIUtils.GetSizeFromDpiInt(Consts.ToolbarColorArrowWidth);
				return new Rectangle(this.Width - arrowWidth, 0, arrowWidth, this.Height);
			}
		}

		private bool _mouseOverButton;
		private bool mouseOverButton
		{
			get { return _mouseOverButton; }
			set 
			{ 
				if (_mouseOverButton == value)
					return;
				_mouseOverButton = value;
				// Only the main part is repainted, because no arrow drawing depends on this flag.
				this.Invalidate(mainButtonRect);
			}
		}

		private bool _mouseOverArrow;
		private bool mouseOverArrow
		{
			get { return _mouseOverArrow; }
			set 
			{
				if (_mouseOverArrow == value)
					return;
				_mouseOverArrow = value;
				// The whole control is repainted, because OnPaint also draws a border around the
				// main part while the arrow is hovered.
				this.Invalidate();
			}
		}
		
		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseMove(e);
			// The two rectangles split the control, so any point inside it sets exactly one flag;
			// points outside the bounds leave both unchanged.
			if (mainButtonRect.Contains(e.Location))
			{
				this.mouseOverArrow = false;
				this.mouseOverButton = true;
			}
			else
			{
				if (arrowButtonRect.Contains(e.Location))
				{
					this.mouseOverButton = false;
					this.mouseOverArrow = true;
				}
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			this.mouseOverArrow = false;
			this.mouseOverButton = false;
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			Rectangle r = this.mainButtonRect;
			// Pressed takes precedence over hover, so an open popup keeps the main part pressed
			// even under the mouse.
			Color backColor = this.Styles.BackgroundColor;
			if (this.PopupOpened)
				backColor = this.Styles.BackgroundColorPressed;
			else
				if (this.mouseOverButton)
					backColor = this.Styles.BackgroundColorMouseOver;
			SolidBrush backBrush = new SolidBrush(backColor);
			e.Graphics.FillRectangle(backBrush, r);
			if (backBrush != null)
				backBrush.Dispose();
			backBrush = null;

			Rectangle iconBounds = Rectangle.Empty;
			Size imageSize;
			if (this.Image != null)
			{
				imageSize = this.Image.Size;
				if (this.ResizeImageForDPI)
					imageSize = new Size(DPIUtils.GetSizeFromDpiInt(imageSize.Width), DPIUtils.GetSizeFromDpiInt(imageSize.Height));
				// The image is centred in the main part at its DPI-scaled size when
				// ResizeImageForDPI is set.
				iconBounds = new Rectangle(
					r.X + (r.Width - imageSize.Width) / 2, 
					r.Y + (r.Height - imageSize.Height) / 2, 
					imageSize.Width, 
					imageSize.Height);
				if (this.Enabled)
					e.Graphics.DrawImage(this.Image, iconBounds);
				else
					ControlPaint.DrawImageDisabled(e.Graphics, this.Image, iconBounds.X, iconBounds.Y, this.Styles.BackgroundColor);
			}

			int colorWidth = DPIUtils.GetSizeFromDpiInt(Consts.ToolbarColorButtonColorWidth);
			int colorHeight = DPIUtils.GetSizeFromDpiInt(Consts.ToolbarColorButtonColorHeight);
			int colorIndent = DPIUtils.GetSizeFromDpiInt(Consts.ToolbarColorButtonColorIndent);

			// The swatch is centred horizontally and sits colorIndent above the bottom edge; e.g.
			// a height of 22, a swatch height of 4 and an indent of 2 give y 16.
			Rectangle colorRect = new Rectangle(
				r.X + (r.Width - colorWidth) / 2, 
				r.Y + r.Height - colorHeight - colorIndent, 
				colorWidth, 
				colorHeight);
			SolidBrush colorBrush = new SolidBrush(this.Color);
			e.Graphics.FillRectangle(colorBrush, colorRect);
			if (colorBrush != null)
				colorBrush.Dispose();
			colorBrush = null;

			// Outlines the main part in the hover colour while only the arrow is hovered, so the
			// two halves still read as one button.
			if (this.mouseOverArrow)
				if (!this.PopupOpened)
					ControlPaint.DrawBorder(e.Graphics, r, this.Styles.BackgroundColorMouseOver, ButtonBorderStyle.Solid);

			r = this.arrowButtonRect;
			backColor = this.Styles.BackgroundColor;
			if (this.PopupOpened)
				backColor = this.Styles.BackgroundColorPressed;
			else
				if (this.mouseOverArrow)
					backColor = this.Styles.BackgroundColorMouseOver;
			backBrush = new SolidBrush(backColor);
			e.Graphics.FillRectangle(backBrush, r);
			if (backBrush != null)
				backBrush.Dispose();
			backBrush = null;

			Image downArrowImage = Images.bottom_arrow;
			Size downArrowImageSize = new Size(DPIUtils.GetSizeFromDpiInt(downArrowImage.Width), DPIUtils.GetSizeFromDpiInt(downArrowImage.Height));
			Rectangle downArrowImageBounds = new Rectangle(
				r.X + (r.Width - downArrowImageSize.Width) / 2, 
				r.Y + (r.Height - downArrowImageSize.Height) / 2, 
				downArrowImageSize.Width, 
				downArrowImageSize.Height);
			e.Graphics.DrawImage(downArrowImage, downArrowImageBounds);
		}
		
		/// <summary>
		/// A click on the arrow part only opens the popup; any other point calls the base click
		/// directly, skipping the empty override below.
		/// </summary>
		protected override void OnMouseClick(System.Windows.Forms.MouseEventArgs e)
		{
			if (arrowButtonRect.Contains(e.Location))
			{
				this.ShowPopup();
			}
			else
			{	
				base.OnClick(e);
			}
		}

		/// <summary>
		/// Kept empty so that a normal click, including one on the arrow, does not reach the base
		/// click handling; that happens only through the explicit base.OnClick calls in this class.
		/// </summary>
		protected override void  OnClick(EventArgs e)
		{
			// disable default back
		}

		public override void UpdateState(CommandBars commandBars)
		{
			base.UpdateState(commandBars);
		}

		/// <summary>
		/// Returns at once if already open; otherwise other popups are hidden first and the flag is
		/// set before Show, so the pressed look paints straight away.
		/// </summary>
		public void ShowPopup()
		{
			if (this.PopupOpened)
				return;
			this.HideAllPopups();
			this.PopupOpened = true;
			if (this.PopupForm == null)
			{
				this.PopupForm = new ToolbarColorPickerPopup();
				this.PopupForm.ParentControl = this;
				this.PopupForm.MoreColorsClicked += new EventHandler(this.onPopupMoreColorsClicked);
                this.PopupForm.ColorSelected += new EventHandler(this.onPopupColorSelected);
			}
			// The popup's top-left corner is placed at the button's bottom-left corner, converted
			// to screen coordinates.
			Point p = this.PointToScreen(new Point(0, this.Height));
			this.PopupForm.Location = p;
			this.PopupForm.Show();
			// Tracking starts only after Show, on the form that is now visible.
			this.attachHook();

		}

		private void onPopupColorSelected(object sender, EventArgs e)
		{
			if (this.PopupForm == null)
				return;
			// Color is updated before the base click fires, so click handlers see the newly picked
			// colour.
			this.Color = this.PopupForm.CurrentColor;
			base.OnClick(e);
		}

		private void attachHook()
		{
			if (this.hook == null)
			{
				this.hook = new ToolbarPopupHook();
				this.hook.NeedCloseForm += new EventHandler<NeedCloseFormEventArgs>(this.onNeedCloseForm);
			}
			this.hook.TrackForm(this.PopupForm);
		}

		private void onNeedCloseForm(object sender, NeedCloseFormEventArgs e)
		{
			this.ClosePopup();
		}

		/// <summary>
		/// Does nothing when the popup was never created or is already closed; the form is only
		/// hidden, not disposed, so the next ShowPopup reuses it.
		/// </summary>
		public void ClosePopup()
		{
			if (this.PopupForm == null)
				return;
			if (!this.PopupOpened)
				return;
			if (this.hook != null)
				this.hook.Dispose();
			this.PopupForm.Visible = false;
			this.PopupOpened = false;
		}

		private void onPopupMoreColorsClicked(object sender, EventArgs e)
		{
			this.showColorsDialog();
		}

		/// <summary>
		/// Borrows palette slot 32 of the active workbook to seed Excel's Edit Color dialog with
		/// the current Color and to read back the user's choice.
		/// </summary>
		private void showColorsDialog()
		{
			Microsoft.Office.Interop.Excel.Dialogs dialogs = null;
			Microsoft.Office.Interop.Excel.Workbook wb = null;
			Microsoft.Office.Interop.Excel.Dialog dlg = null;

			// The same index is written, passed as the dialog's first argument and read back, so
			// all three must stay in step.
			int paletteColorIndex = 32;
			object pickedColor = null;
			object savedColor = null;

			try
			{
				// Checking Dialogs object is null
                dialogs = ((Microsoft.Office.Interop.Excel._Application)adxExcelUtils.Application.excelApp).Dialogs;
				// The early returns leave savedColor null, so the finally block restores nothing
				// and only releases the COM references.
				if (dialogs == null)
					return;

				// Checking ActiveWorkbook object is null
				wb = adxExcelUtils.Application.ActiveWorkbook;
				if (wb == null)
					return;

				dlg = dialogs[Microsoft.Office.Interop.Excel.XlBuiltInDialog.xlDialogEditColor];
				if (dlg == null)
					return;

				// Keep the slot's value before overwriting it, so the palette can be restored once
				// the dialog closes, confirmed or not.
				savedColor = ((Microsoft.Office.Interop.Excel._Workbook)wb).get_Colors(paletteColorIndex);

				// Setting the color to what should be displayed in the pop-up
				((Microsoft.Office.Interop.Excel._Workbook)wb).set_Colors(paletteColorIndex, ColorTranslator.ToOle(this.Color));

				// Show returns true only when the user confirms. On cancel, the colour stays and
				// only the palette slot is restored.
				if (dlg.Show(paletteColorIndex
					, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value
					, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value
					, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value
					, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value)) 
				{
					// The dialog writes the confirmed colour into the slot, so it is read here as
					// an OLE colour value and then converted with FromOle.
					pickedColor = ((Microsoft.Office.Interop.Excel._Workbook)wb).get_Colors(paletteColorIndex);
					((Microsoft.Office.Interop.Excel._Workbook)wb).set_Colors(paletteColorIndex, savedColor); // restoring

					this.Color = ColorTranslator.FromOle(Convert.ToInt32(pickedColor));

					// Confirming the dialog counts as a click, the same as choosing a colour from
					// the popup.
					base.OnClick(EventArgs.Empty);
				}
			}
			finally
			{
				// Once the slot was read, it is restored on every exit, so a cancelled or failed
				// dialog leaves the palette as it was too.
				if (savedColor != null)
					((Microsoft.Office.Interop.Excel._Workbook)wb).set_Colors(paletteColorIndex, savedColor); // restoring
				adxUtils.ReleaseComObject(dialogs);
				adxUtils.ReleaseComObject(wb);
				adxUtils.ReleaseComObject(dlg);
			}
		}
	}
}
