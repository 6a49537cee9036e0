/*
 * Offers every installed font family in a fill-docked combo box with its text editor hidden, and
 * reports picks through SelectedFontNameChanged; the selection's font name flows back in through
 * UpdateSelectionStates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace AddinExpress.AddIns.xlSmartToolbar 
{
  /// <summary>
  /// Font name picker that hosts a DevExpress combo box listing the installed font families.
  /// </summary>
  public class ToolbarFontDropDown : ToolbarControl 
  {
    public event EventHandler<SelectedFontNameChangedArgs> SelectedFontNameChanged;

    /// <summary>
    /// Cleared only around the assignment in UpdateSelectionStates, so the change handler can tell
    /// mirroring from a user pick.
    /// </summary>
    bool fireValueChanged = true;
    ComboBoxEdit innerControl = new ComboBoxEdit();

    public ToolbarFontDropDown() 
    {
      this.Size = new Size(Common.DPIUtils.GetSizeFromDpiInt(Consts.ToolbarDropDownWidth), Common.DPIUtils.GetSizeFromDpiInt(Consts.ToolbarDropDownHeight));
      this.innerControl.Properties.DropDownRows = 14;
      this.innerControl.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
      this.innerControl.Dock = DockStyle.Fill;
      // Families are read once here; fonts installed later are not listed.
      foreach (FontFamily family in FontFamily.Families)
        this.innerControl.Properties.Items.Add(family.Name);
      this.innerControl.EditValueChanged += new EventHandler(this.onEditValueChanged);
      this.Controls.Add(this.innerControl);
    }

    public bool PopupOpened
    {
      // ToolbarPopup reads this to stay open while the list is dropped down, as the list lies
      // outside the popup form.
      get { return innerControl.IsPopupOpen; }
    }

    private void onEditValueChanged(object sender, EventArgs e) 
    {
      // Convert.ToString turns a null EditValue into an empty string.
      if (fireValueChanged && this.SelectedFontNameChanged != null)
        this.SelectedFontNameChanged(this, new SelectedFontNameChangedArgs(Convert.ToString(innerControl.EditValue)));
    }

    /// <summary>
    /// Mirrors the current selection's font name without raising SelectedFontNameChanged.
    /// </summary>
    public override void UpdateSelectionStates(string fontName, decimal fontSize)
    {
      base.UpdateSelectionStates(fontName, fontSize);
      fireValueChanged = false;
      innerControl.EditValue = fontName;
      fireValueChanged = true;
    }
  }
}
