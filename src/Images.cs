/*
 * Loads the add-in's pictures from this assembly's embedded resources by name, decoding a new
 * Bitmap from the resource stream on every property read, so two reads never share one object.
 */
using System.Drawing;

namespace AddinExpress.AddIns.xlSmartToolbar {

  /// <summary>
  /// The add-in's images: the PNG files of the Images folder, embedded under their own names.
  /// </summary>
  internal static class Images {
    /// <summary>
    /// The name goes to GetManifestResourceStream as is, with no namespace prefix, so the manifest
    /// name must equal the property's name exactly; an unknown name gives a null stream, on which
    /// the Bitmap constructor throws.
    /// </summary>
    private static Bitmap get(string name) {
      return new Bitmap(typeof(Images).Assembly.GetManifestResourceStream(name));
    }

    /// <summary>
    /// Each property passes its own name, so renaming only the property or only the resource fails
    /// at the first read and not at build time.
    /// </summary>
    internal static Bitmap general { get { return get("general"); } }
    internal static Bitmap number { get { return get("number"); } }
    internal static Bitmap currency { get { return get("currency"); } }
    internal static Bitmap accounting { get { return get("accounting"); } }
    internal static Bitmap short_date { get { return get("short_date"); } }
    internal static Bitmap long_date { get { return get("long_date"); } }
    internal static Bitmap time { get { return get("time"); } }
    internal static Bitmap percentage { get { return get("percentage"); } }
    internal static Bitmap fraction { get { return get("fraction"); } }
    internal static Bitmap scientific { get { return get("scientific"); } }
    internal static Bitmap text { get { return get("text"); } }
    internal static Bitmap about { get { return get("about"); } }
    internal static Bitmap help { get { return get("help"); } }
    internal static Bitmap support { get { return get("support"); } }
    internal static Bitmap formats { get { return get("formats"); } }
    internal static Bitmap remove_rows_columns { get { return get("remove_rows_columns"); } }
    internal static Bitmap sign_sum { get { return get("sign_sum"); } }
    internal static Bitmap average { get { return get("average"); } }
    internal static Bitmap count { get { return get("count"); } }
    internal static Bitmap max { get { return get("max"); } }
    internal static Bitmap min { get { return get("min"); } }
    internal static Bitmap insert { get { return get("insert"); } }
    /// <summary>
    /// ToolbarDropDown.OnPaint reads this on every repaint, so the arrow is decoded again each time
    /// the control paints.
    /// </summary>
    internal static Bitmap bottom_arrow { get { return get("bottom_arrow"); } }
    internal static Bitmap _32 { get { return get("_32"); } }
    internal static Bitmap _48 { get { return get("_48"); } }
  }
}
