/*
 * Event data carrying one decimal font size, fixed at construction since the setter is private.
 */
using System;

namespace AddinExpress.AddIns.xlSmartToolbar {

  public sealed class FontSizeChangedArgs : EventArgs {
    public FontSizeChangedArgs(decimal fontSize) {
      FontSize = fontSize;
    }

    public decimal FontSize { get; private set; }
  }
}
