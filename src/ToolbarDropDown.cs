/*
 * Draws and routes a split button: a square main part at the left runs the idMso command through
 * the base ToolbarControl click, and the rest of the width opens the attached ToolbarPopup below
 * the control, which paints as pressed while the popup is visible.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Core;
using AddinExpress.AddIns.Common;

namespace AddinExpress.AddIns.xlSmartToolbar {

  /// <summary>
  /// Split button: the main part runs the command, the arrow at its right opens the popup below.
  /// Without a command any click opens the popup.
  /// </summary>
  public class ToolbarDropDown : ToolbarControl {
    /// <summary>
    /// May be null; ShowPopup then does nothing and PopupOpened stays false.
    /// </summary>
    public ToolbarPopup PopupForm;

    public ToolbarDropDown() {
      this.setDefaultSize();
    }

    public ToolbarDropDown(CommandBars commandBars, string idMSO, ToolbarPopup popupForm) {
      this.IDMSO = idMSO;
      this.PopupForm = popupForm;
      // IDMSO is set first, as the label, image and tips are looked up by it.
      this.fillMSOProperties(commandBars);
      this.setDefaultSize();
    }

    public void setDefaultSize() {
      // The height equals the main part's width, so the main part is square and the arrow gets
      // ToolbarSplitButtonWidth minus ToolbarDefaultControlWidth.
      this.Size = new Size(DPIUtils.GetSizeFromDpiInt(Consts.ToolbarSplitButtonWidth), DPIUtils.GetSizeFromDpiInt(Consts.ToolbarDefaultControlWidth));
    }

    public bool PopupOpened {
      get { return this.PopupForm != null && this.PopupForm.Visible; }
    }

    private Rectangle mainButtonRect {
      get { return new Rectangle(0, 0, DPIUtils.GetSizeFromDpiInt(Consts.ToolbarDefaultControlWidth), this.Height); }
    }

    private Rectangle arrowButtonRect {
      get { return new Rectangle(this.mainButtonRect.Width, 0, this.Width - this.mainButtonRect.Width, this.Height); }
    }

    public void ShowPopup() {
      if (this.PopupForm == null)
        return;
      this.HideAllPopups();
      this.PopupForm.ShowPopup(this, this.PointToScreen(new Point(0, this.Height)));
    }

    protected override void OnMouseClick(MouseEventArgs e) {
      base.OnMouseClick(e);
      // A click on the main part goes straight to ToolbarControl.OnClick, since this class's own
      // OnClick override does nothing.
      if (string.IsNullOrEmpty(this.IDMSO) || this.arrowButtonRect.Contains(e.Location))
        this.ShowPopup();
      else
        base.OnClick(e);
    }

    /// <summary>
    /// Left empty: OnMouseClick knows which part was clicked.
    /// </summary>
    protected override void OnClick(EventArgs e) {
    }

    protected override void OnPaint(PaintEventArgs e) {
      var color = this.Styles.BackgroundColor;
      // The pressed colour wins over hover, and a disabled control shows no hover.
      if (this.PopupOpened)
        color = this.Styles.BackgroundColorPressed;
      else if (this.Enabled && this.MouseOver)
        color = this.Styles.BackgroundColorMouseOver;
      using (var brush = new SolidBrush(color))
        e.Graphics.FillRectangle(brush, this.ClientRectangle);
      if (this.Image != null)
        this.drawImage(e.Graphics, this.Image, this.mainButtonRect, this.ResizeImageForDPI);
      // The arrow is always scaled for DPI; the main image only when ResizeImageForDPI is set.
      this.drawImage(e.Graphics, Images.bottom_arrow, this.arrowButtonRect, true);
    }

    private void drawImage(Graphics graphics, Image image, Rectangle rect, bool resize) {
      var size = resize ? new Size(DPIUtils.GetSizeFromDpiInt(image.Width), DPIUtils.GetSizeFromDpiInt(image.Height)) : image.Size;
      // Centres the image: a 16 by 16 image in a 24 by 24 rect lands at offset 4, 4.
      var bounds = new Rectangle(rect.X + (rect.Width - size.Width) / 2, rect.Y + (rect.Height - size.Height) / 2, size.Width, size.Height);
      if (this.Enabled)
        graphics.DrawImage(image, bounds);
      else
        ControlPaint.DrawImageDisabled(graphics, image, bounds.X, bounds.Y, this.Styles.BackgroundColor);
    }
  }
}
