/*
 * Shared palette for toolbar painting: ToolbarButton fills its background by state and draws text
 * in TextColor. The fields are static and assignable, so a change affects every control painted
 * afterward.
 */
using System.Drawing;

namespace AddinExpress.AddIns.xlSmartToolbar {
  public static class Styles {
    public static System.Drawing.Color TextColor = System.Drawing.Color.FromArgb(68, 68, 68);
    public static System.Drawing.Color BackgroundColor = System.Drawing.Color.White;
    public static System.Drawing.Color BackgroundColorMouseOver = System.Drawing.Color.FromArgb(211, 240, 224);
    public static System.Drawing.Color BackgroundColorPressed = System.Drawing.Color.FromArgb(159, 213, 183);
    public static System.Drawing.Color SeparatorColor = System.Drawing.Color.FromArgb(180, 180, 180);
    public static System.Drawing.Font DefaultFont = new Font("Segoe UI", 9, FontStyle.Regular);
  }
}
