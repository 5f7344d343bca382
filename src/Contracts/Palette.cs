/*
 * Holds shared color values as public static fields, along with a shared Effect slot and the
 * ContentManager passed to the constructor. The colors are set when the type is initialized and
 * can be read anywhere without an instance.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Profiles;

namespace Contracts
{
	/// <summary>
	/// Commonly used palletes and color defenitions.
	/// </summary>
  public class Palette
  {
	  private ContentManager content;
	  private static Loader random;
	  /// <summary>
	  /// Public and static, and not assigned anywhere in this class, so it stays null until outside
	  /// code sets it.
	  /// </summary>
	  public static Effect SharedEffect;
		#region Colors
		/// <summary>
		/// Float components use the 0 to 1 range that XNA's Color constructor expects; alpha is 1
		/// unless given.
		/// </summary>
		public static Color OffWhite = new Color(0.99f, 0.99f, 0.99f);
    public static Color GoldTone = new Color(0.8f, 0.65f, 0.02f); //light, yellow
    public static Color LimeGreen = new Color(0.26f, 0.8f, 0.06f); //light, green
    public static Color RustBrown = new Color(0.32f, 0.1f, 0.04f); //brown
    public static Color DeepBrown = new Color(0.09f, 0.05f, 0.03f); //dark brown
    public static Color MaroonDark = new Color(0.17f, 0.06f, 0.06f); //dark, red
    public static Color TealAccent = new Color(0.11f, 0.8f, 0.58f); //light, turquoise
    public static Color OliveShade = new Color(0.3f, 0.3f, 0.12f);
    public static Color DarkGrey = new Color(0.12f, 0.12f, 0.12f); //dark grey
    public static Color BrickRed = new Color(0.44f, 0.08f, 0.03f);
    /// <summary>
    /// Four player colors, indexed 0 to 3; any other index throws IndexOutOfRangeException.
    /// </summary>
    public static Color[] PlayerColors = new Color[4] { new Color(0.8f, 0.2f, 0f), new Color(0.8f, 0.48f, 0f), new Color(0f, 0.4f, 1f), new Color(0.05f, 0.66f, 0.1f) };
    public static Color MediumGrey = new Color(0.2f, 0.2f, 0.2f);
    public static Color WhiteTone = Color.White;
    public static Color BlackTone = Color.Black;
    public static Color BrownTone = new Color(0.18f, 0.1f, 0.04f);
    public static Color NearBlack = new Color(0.03f, 0.03f, 0.03f);
    public static Color BrightRed = new Color(0.8f, 0.07f, 0.01f); //red
    public static Color ForestGreen = new Color(0.03f, 0.27f, 0.1f); //dark green
    public static Color CharcoalBrown = new Color(0.09f, 0.04f, 0.03f); //dark brown
    /// <summary>
    /// Has the same components as MediumGrey, just as DeepGreen matches ForestGreen. Changing one
    /// of a pair leaves the other as it was.
    /// </summary>
    public static Color SlateGrey = new Color(0.2f, 0.2f, 0.2f);
    /// <summary>
    /// Kept as a Vector4 rather than a Color: white with alpha 0.4, which gives (1, 1, 1, 0.4)
    /// after ToVector4.
    /// </summary>
    public static Vector4 OverlayTint = new Color(1.0f, 1.0f, 1.0f, 0.4f).ToVector4();
    public static Color GrassGreen = new Color(0.22f, 0.45f, 0.06f);
    public static Color DeepGreen = new Color(0.03f, 0.27f, 0.1f);
    public static Color LeafGreen = new Color(0.46f, 0.67f, 0.05f);

    /// <summary>
    /// Only stores the content manager; none of the static colors depend on it.
    /// </summary>
    public Palette(ContentManager contentManager)
    {
      content = contentManager;
    }
    #endregion Colors
  }
}
