using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace AddinExpress.AddIns.xlSmartToolbar {

  /// <summary>
  /// Gives each control the current values of the shared Styles.
  /// </summary>
  public class ToolbarStyles {
    public Color TextColor { get { return Styles.TextColor; } }
    public Color BackgroundColor { get { return Styles.BackgroundColor; } }
    public Color BackgroundColorMouseOver { get { return Styles.BackgroundColorMouseOver; } }
    public Color BackgroundColorPressed { get { return Styles.BackgroundColorPressed; } }
    public Color SeparatorColor { get { return Styles.SeparatorColor; } }
  }

  /// <summary>
  /// Base of every toolbar control: a built-in command by its idMso, with the host's label, image
  /// and tips, its enabled and pressed states, and a click that runs the command.
  /// </summary>
  public class ToolbarControl : System.Windows.Forms.UserControl {
    private ToolTip toolTip = new ToolTip { ShowAlways = true };
    private Image image;
    private string screenTip;
    private string superTip;
    private bool pressed;

    public ToolbarControl() {
      this.Styles = new ToolbarStyles();
      this.AllowDisabled = true;
      this.DefaultActionOnClick = true;
      this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
    }

    public ToolbarStyles Styles { get; private set; }
    public string IDMSO { get; set; }
    public bool AllowPressed { get; set; }
    public bool AllowDisabled { get; set; }
    public bool ResizeImageForDPI { get; set; }
    public bool MouseOver { get; private set; }

    /// <summary>
    /// When true and the control has an idMso, a click runs the host command instead of raising
    /// Click.
    /// </summary>
    public bool DefaultActionOnClick { get; set; }

    public Image Image {
      get { return this.image; }
      set {
        this.image = value;
        this.Invalidate();
      }
    }

    /// <summary>
    /// The title of the tooltip, or its text when there is no super tip.
    /// </summary>
    public string ScreenTip {
      get { return this.screenTip; }
      set {
        this.screenTip = value;
        this.updateToolTip();
      }
    }

    /// <summary>
    /// The text of the tooltip.
    /// </summary>
    public string SuperTip {
      get { return this.superTip; }
      set {
        this.superTip = value;
        this.updateToolTip();
      }
    }

    private void updateToolTip() {
      bool hasSuperTip = !string.IsNullOrEmpty(this.superTip);
      this.toolTip.ToolTipTitle = hasSuperTip ? withLineBreaks(this.screenTip) : string.Empty;
      this.toolTip.SetToolTip(this, withLineBreaks(hasSuperTip ? this.superTip : this.screenTip));
    }

    /// <summary>
    /// The tips mark their line breaks with &lt;br&gt;: each becomes a line break, in place of the line end before it.
    /// </summary>
    private static string withLineBreaks(string tip) {
      return tip == null ? null : Regex.Replace(tip, @"\r?\n?<br/?>", "\n").Trim();
    }

    public bool Pressed {
      get { return this.pressed; }
      set {
        if (this.pressed == value)
          return;
        this.pressed = value;
        this.Invalidate();
      }
    }

    public void fillMSOProperties() {
      this.Text = MSOUtils.GetLabel(this.IDMSO);
      this.Image = MSOUtils.GetImage(this.IDMSO, Consts.ToolbarImageSize);
      this.ScreenTip = MSOUtils.GetScreentip(this.IDMSO);
      this.SuperTip = MSOUtils.GetSupertip(this.IDMSO);
    }

    public void fillMSOProperties(CommandBars commandBars) {
      this.Text = MSOUtils.GetLabel(commandBars, this.IDMSO);
      this.Image = MSOUtils.GetImage(commandBars, this.IDMSO, Consts.ToolbarImageSize);
      this.ScreenTip = MSOUtils.GetScreentip(commandBars, this.IDMSO);
      this.SuperTip = MSOUtils.GetSupertip(commandBars, this.IDMSO);
    }

    /// <summary>
    /// Mirrors the host's enabled and pressed states of the command, as far as they are allowed.
    /// </summary>
    public virtual void UpdateState(CommandBars commandBars) {
      if (string.IsNullOrEmpty(this.IDMSO))
        return;
      if (this.AllowDisabled)
        this.Enabled = MSOUtils.GetEnabled(commandBars, this.IDMSO);
      if (this.AllowPressed)
        this.Pressed = MSOUtils.GetPressed(commandBars, this.IDMSO);
    }

    public virtual void UpdateSelectionStates(string fontName, decimal fontSize) {
    }

    /// <summary>
    /// Closes every open popup and colour picker of the toolbar.
    /// </summary>
    public void HideAllPopups() {
      foreach (Form form in new System.Collections.ArrayList(Application.OpenForms)) {
        if (form is ToolbarPopup)
          ((ToolbarPopup)form).ClosePopup();
        var colorPicker = form as ToolbarColorPickerPopup;
        if (colorPicker != null && colorPicker.ParentControl != null)
          colorPicker.ParentControl.ClosePopup();
      }
    }

    /// <summary>
    /// The command runs after the popups have closed: the add-in module gets the idMso as an
    /// unmanaged string, which AddinManager.onSendMessage frees.
    /// </summary>
    protected override void OnClick(EventArgs e) {
      if (this.DefaultActionOnClick && !string.IsNullOrEmpty(this.IDMSO)) {
        this.HideAllPopups();
        AddinExpress.MSO.ADXAddinModule.CurrentInstance.SendMessage(Consts.MSG_MSOCLICK, Marshal.StringToHGlobalAuto(this.IDMSO), IntPtr.Zero);
      } else
        base.OnClick(e);
    }

    protected override void OnMouseEnter(EventArgs e) {
      base.OnMouseEnter(e);
      this.MouseOver = true;
      this.Invalidate();
    }

    protected override void OnMouseLeave(EventArgs e) {
      base.OnMouseLeave(e);
      this.MouseOver = false;
      this.Invalidate();
    }
  }
}
