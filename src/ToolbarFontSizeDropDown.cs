/*
 * A font size picker hosting a DevExpress ComboBoxEdit that fills the control and lists fixed
 * sizes from 8 to 72. Selections made in the combo raise FontSizeChanged, while values set through
 * FontSize or UpdateSelectionStates clear the fireValueChanged flag around the assignment so the
 * handler returns without raising it.
 */
using System;
using DevExpress.XtraEditors;

namespace AddinExpress.AddIns.xlSmartToolbar 
{
  public class ToolbarFontSizeDropDown : ToolbarControl 
  {
    public event EventHandler<FontSizeChangedArgs> FontSizeChanged;

    public decimal FontSize
    {
      get
      {
        // Reports 0 when there is no inner control or no selection; a chosen item such as 12
        // converts to 12m.
        if (innerControl == null)
          return 0;
        if (innerControl.EditValue == null)
          return 0;
        return Convert.ToDecimal(innerControl.EditValue);
      }
      set
      {
        if (innerControl == null)
          return;
        // This relies on EditValueChanged firing during the assignment itself, while the flag is
        // still false.
        fireValueChanged = false;
        innerControl.EditValue = value;
        fireValueChanged = true;
      }
    }
    
    public bool PopupOpened
    {
      get
      {
        if (innerControl == null)
          return false;
        return innerControl.IsPopupOpen;
      }
    }

    bool fireValueChanged = true;
    DevExpress.XtraEditors.ComboBoxEdit innerControl = null;

    public ToolbarFontSizeDropDown() 
    {
      // Size must be set before the inner control is built, since it copies this.Height and
      // this.Size.
      this.setDefaultSize();
      this.initInnerControl();
    }

    void setDefaultSize() 
    {
      this.Size = new System.Drawing.Size(Common.DPIUtils.GetSizeFromDpiInt(Consts.ToolbarColorButtonWidth), Common.DPIUtils.GetSizeFromDpiInt(Consts.ToolbarDropDownHeight));
    }

    void fillInnerControlItems() 
    {
      if (this.innerControl == null)
        return;

      this.innerControl.Properties.Items.Clear();
      // Items are stored as int; FontSize converts whichever one is selected to decimal.
      this.innerControl.Properties.Items.Add(8);
      this.innerControl.Properties.Items.Add(9);
      this.innerControl.Properties.Items.Add(10);
      this.innerControl.Properties.Items.Add(11);
      this.innerControl.Properties.Items.Add(12);
      this.innerControl.Properties.Items.Add(14);
      this.innerControl.Properties.Items.Add(16);
      this.innerControl.Properties.Items.Add(18);
      this.innerControl.Properties.Items.Add(20);
      this.innerControl.Properties.Items.Add(22);
      this.innerControl.Properties.Items.Add(24);
      this.innerControl.Properties.Items.Add(26);
      this.innerControl.Properties.Items.Add(28);
      this.innerControl.Properties.Items.Add(36);
      this.innerControl.Properties.Items.Add(48);
      this.innerControl.Properties.Items.Add(72);
    }

    void initInnerControl() 
    {
      this.innerControl = new DevExpress.XtraEditors.ComboBoxEdit();
      this.innerControl.Properties.DropDownRows = 14;
      // With the text editor hidden, the value can be picked from the list but not typed.
      this.innerControl.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
      this.innerControl.Font = new System.Drawing.Font(this.innerControl.Font.FontFamily, 10, System.Drawing.FontStyle.Regular);
      this.innerControl.Properties.AutoHeight = false;
      this.innerControl.Properties.DropDownItemHeight = this.Height;
      this.innerControl.Properties.AppearanceDropDown.Font = new System.Drawing.Font(this.innerControl.Properties.AppearanceDropDown.Font.FontFamily, 10, System.Drawing.FontStyle.Regular);
      this.innerControl.Location = new System.Drawing.Point(0, 0);
      this.innerControl.Size = this.Size;

      this.innerControl.EditValueChanged += new EventHandler(this.onEditValueChanged);
      // Buttons[0] is the drop-down arrow button, widened to the scaled 20-pixel arrow width.
      this.innerControl.Properties.Buttons[0].Width = Common.DPIUtils.GetSizeFromDpiInt(Consts.ToolbarColorArrowWidth);
      this.Controls.Add(this.innerControl);

      this.fillInnerControlItems();
    }

    private void onEditValueChanged(object sender, EventArgs e) 
    {
      if (!fireValueChanged)
        return;
      if (this.FontSizeChanged != null)
        this.FontSizeChanged(this, new FontSizeChangedArgs(FontSize));
    }

    protected override void OnSizeChanged(EventArgs e) 
    {
      base.OnSizeChanged(e);
      // The null check matters because setDefaultSize in the constructor changes Size before
      // initInnerControl runs.
      if (this.innerControl != null)
        this.innerControl.Size = this.Size;
    }

    public override void UpdateSelectionStates(string fontName, decimal fontSize)
    {
      base.UpdateSelectionStates(fontName, fontSize);
      // Assigning through FontSize keeps this state update from raising FontSizeChanged.
      FontSize = fontSize;
    }
  }
}
