using System;

namespace AddinExpress.AddIns.xlSmartToolbar {

  /// <summary>
  /// Carries the newly selected font name from the picker to its subscribers.
  /// </summary>
  public sealed class SelectedFontNameChangedArgs : EventArgs {
    public SelectedFontNameChangedArgs(string fontName) {
      FontName = fontName;
    }

    public string FontName { get; private set; }
  }
}
