/*
 * A toolbar button that paints itself: a background chosen by hover and pressed state, an optional
 * image, and optionally its text beside the image. The constructors that take an idMso store it
 * and call the base fillMSOProperties, then give the button a square DPI-scaled default size;
 * ShowText changes trigger a repaint.
 */
using System.Drawing.Imaging;

namespace AddinExpress.AddIns.xlSmartToolbar {

  public class ToolbarButton : ToolbarControl {
    private System.Drawing.Image hoverImage;
    private bool showText;

    public System.Drawing.Image HoverImage {
      get { return this.hoverImage; }
      set { this.hoverImage = value; }
    }

    public bool ShowText {
      get { return this.showText; }
      set {
        // Repainting only on a real change avoids needless Invalidate calls.
        if (this.showText == value)
          return;
        this.showText = value;
        this.Invalidate();
      }
    }

    /// <summary>
    /// When false, the background stays BackgroundColor in every state.
    /// </summary>
    public bool ShowHoverBackground = true;

    public ToolbarButton() {
      this.setDefaultSize();
    }

    public ToolbarButton(string idMSO) {
      this.IDMSO = idMSO;
      this.fillMSOProperties();
      this.setDefaultSize();
    }

    public ToolbarButton(Microsoft.Office.Core.CommandBars commandBars, string idMSO) {
      this.IDMSO = idMSO;
      this.fillMSOProperties(commandBars);
      this.setDefaultSize();
    }

    public ToolbarButton(Microsoft.Office.Core.CommandBars commandBars, string idMSO, bool allowPressed, bool showText) {
      this.IDMSO = idMSO;
      this.AllowPressed = allowPressed;
      this.ShowText = showText;
      this.fillMSOProperties(commandBars);
      this.setDefaultSize();
      // Only this constructor asks for a full repaint on every resize, which the text layout needs
      // since its rect spans the whole width.
      this.ResizeRedraw = true;
    }

    public ToolbarButton(Microsoft.Office.Core.CommandBars commandBars, string idMSO, bool allowPressed) {
      this.AllowPressed = allowPressed;
      this.IDMSO = idMSO;
      this.fillMSOProperties(commandBars);
      this.setDefaultSize();
    }

    public void setDefaultSize() {
      // Square: both sides are the 40-pixel default width after DPI scaling.
      this.Size = new System.Drawing.Size(Common.DPIUtils.GetSizeFromDpiInt(Consts.ToolbarDefaultControlWidth), Common.DPIUtils.GetSizeFromDpiInt(Consts.ToolbarDefaultControlWidth));
    }

    protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
      var rect = new System.Drawing.Rectangle(0, 0, this.Width, this.Height);

      var color = Styles.BackgroundColor;
      if (this.Enabled && this.ShowHoverBackground) {
        // Hover wins over pressed, and a disabled button keeps the plain background.
        if (this.MouseOver)
          color = Styles.BackgroundColorMouseOver;
        else if (this.Pressed)
          color = Styles.BackgroundColorPressed;
      }
      var brush = new System.Drawing.SolidBrush(color);
      e.Graphics.FillRectangle(brush, rect);
      if (brush != null)
        brush.Dispose();
      brush = null;

      var imageRect = System.Drawing.Rectangle.Empty;
      if (this.Image != null) {
        var imageSize = this.Image.Size;
        if (this.ResizeImageForDPI) {
          imageSize = new System.Drawing.Size(Common.DPIUtils.GetSizeFromDpiInt(imageSize.Width),
                                              Common.DPIUtils.GetSizeFromDpiInt(imageSize.Height));
        }

        // Centred by default, e.g. a 40-wide button and 32-wide image give x = 4; with text shown,
        // the image sits at the scaled indent instead.
        var imageX = rect.X + (this.Width - imageSize.Width) / 2;
        if (ShowText)
          imageX = rect.X + Common.DPIUtils.GetSizeFromDpiInt(Consts.ToolbarButtonTextIndent);

        imageRect = new System.Drawing.Rectangle(imageX,
                                                 rect.Y + (this.Height - imageSize.Height) / 2,
                                                 imageSize.Width, imageSize.Height);
        // The hover image replaces the normal one only while the mouse is over the button and one
        // is set.
        if (this.MouseOver && this.HoverImage != null) {
          if (this.Enabled)
            e.Graphics.DrawImage(this.HoverImage, imageRect);
          else {
            // DrawImageDisabled takes only a position, so the disabled image is drawn at its own
            // size rather than the scaled imageRect.
            System.Windows.Forms.ControlPaint.DrawImageDisabled(e.Graphics, this.HoverImage, imageRect.X, imageRect.Y, Styles.BackgroundColor);
          }
        } else if (this.Enabled)
          e.Graphics.DrawImage(this.Image, imageRect);
        else {
          System.Windows.Forms.ControlPaint.DrawImageDisabled(e.Graphics, this.Image, imageRect.X, imageRect.Y, Styles.BackgroundColor);
        }
      }

      if (ShowText) {
        // Text starts one indent past the image's right edge: an image at 4 with width 32 gives 4
        // + 32 + 4 = 40 before scaling; with no image the rect is Empty and text starts at the
        // indent.
        var textX = imageRect.X + imageRect.Width + Common.DPIUtils.GetSizeFromDpiInt(Consts.ToolbarButtonTextIndent);
        var textRect = new System.Drawing.Rectangle(textX, rect.Y, rect.Width - textX, rect.Height);

        var textBrush = new System.Drawing.SolidBrush(Styles.TextColor);
        var textFormat = new System.Drawing.StringFormat();
        textFormat.Alignment = System.Drawing.StringAlignment.Near;
        textFormat.LineAlignment = System.Drawing.StringAlignment.Center;
        e.Graphics.DrawString(this.Text, this.Font, textBrush, textRect, textFormat);
        textFormat.Dispose();
        textFormat = null;
        textBrush.Dispose();
        textBrush = null;
      }
    }
  }
}
