/*
 * Base class for labels that draw one or more text segments side by side, separated by " | ", each
 * with an optional smaller shadow text above it, on a tinted background rectangle. Subclasses set
 * the content through the Set methods. MeasureWidth and MeasureHeight compute the box that Draw
 * fills. Draw then places the shadow texts, segments and separators from left to right and returns
 * the padded size.
 */
using System.Linq;
using Contracts;
using Discord;
using Interop2;
using Protocols;
using Scripting;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Layout {
  public abstract class TextWidget : Context {
    /// <summary>
    /// Scale of shadow text relative to the main text. The measuring and drawing code uses the
    /// literal 0.7f with the same value.
    /// </summary>
    public const float ShadowScale = 0.7f;
    protected float opacity = 1f;
    protected Color tint = new Color(45, 45, 45, 255);
    private ShapeTimeline[] segments;
    /// <summary>
    /// Indexed in step with segments. When not null, it needs at least as many entries as segments,
    /// because every loop indexes it by segment index.
    /// </summary>
    private string[] shadowTexts;
    /// <summary>
    /// Static and therefore shared by all widgets. Each constructor replaces it with the current
    /// screen manager's font.
    /// </summary>
    private static SpriteFont font;

    public TextWidget() : base(Switch.On) {
      font = GameContext.GetCurrent().GetScreenManager().Font();
    }

    public virtual bool IsEnabled() {
      return true;
    }

    public void SetSegment(ShapeTimeline segment) {
      segments = new[] { segment };
    }

    public void SetText(string text) {
      segments = new[] { new ShapeTimeline(text, null) };
    }

    public void SetSegments(ShapeTimeline[] newSegments) {
      segments = newSegments;
    }

    public void SetTexts(string[] texts) {
      segments = new ShapeTimeline[texts.Length];
      for (uint r = 0U; r < texts.Length; r++) {
        segments[r] = new ShapeTimeline(texts[r], null);
      }
    }

    public void SetShadowText(string text) {
      shadowTexts = new[] { text };
    }

    public void SetShadowTexts(string[] texts) {
      shadowTexts = texts;
    }

    /// <summary>
    /// Each column is as wide as the wider of its segment and its shadow text at 0.7 size, with one
    /// separator between neighboring columns. For example, with separator width 10, segments 40 and
    /// 60, shadows 50 and 20, and scale 1: 10 + max(40, 35) + max(60, 14) = 110.
    /// </summary>
    public float MeasureWidth(float scale) {
      if (segments == null) {
        return 0f;
      }

      var num = font.MeasureString(" | ").X * scale * (segments.Length - 1);
      for (uint r = 0U; r < segments.Length; r++) {
        num += System.Math.Max(font.MeasureString(segments[r].Name()).X,
                     shadowTexts == null ? 0f : font.MeasureString(shadowTexts[r]).X * 0.7f) *
               scale;
      }

      return num;
    }

    /// <summary>
    /// Adds the first segment's line height to the first shadow text's line height at 0.7 size. For
    /// non-Asian scripts these shrink by 25% and 17.5%, so 40 and 20 become 30 and 0.7 × 20 × 0.825
    /// = 11.55, giving 41.55.
    /// </summary>
    public float MeasureHeight(float scale) {
      if (segments == null || segments.Count() == 0) {
        return 0f;
      }

      var vector = font.MeasureString(segments[0].Name()) * scale;
      var vector2 = shadowTexts == null ? Vector2.Zero : font.MeasureString(shadowTexts[0]) * 0.7f * scale;
      if (!LanguageExtensions.IsAsianScript(Strings.GetCurrentLanguage())) {
        vector.Y -= 0.25f * vector.Y;
      }

      if (!LanguageExtensions.IsAsianScript(Strings.GetCurrentLanguage())) {
        vector2.Y -= 0.175f * vector2.Y;
      }

      return vector.Y + vector2.Y;
    }

    public virtual Vector2 Draw(FrameContext frame, float scale, Vector2 position, Vector2 offset) {
      if (segments == null) {
        return Vector2.Zero;
      }

      var vector = new Vector2(MeasureWidth(scale), MeasureHeight(scale));
      // The main line starts below the shadow text by the shadow's 0.7-size height, trimmed by 7%
      // for non-Asian scripts.
      var vector2 = shadowTexts == null ? Vector2.Zero : font.MeasureString(shadowTexts[0]) * 0.7f * scale;
      if (!LanguageExtensions.IsAsianScript(Strings.GetCurrentLanguage())) {
        vector2.Y -= 0.07f * vector2.Y;
      }

      // offset pads both sides, so the box grows by twice the offset. This padded size is also
      // what Draw returns.
      var vector3 = vector + 2f * offset;
      var renderer = frame.Input2.Batcher;
      renderer.DrawRectangleAt((int) position.X, (int) position.Y, (int) vector3.X, (int) vector3.Y,
          Vector2.Zero, tint * opacity);
      var vector4 = position;
      vector4.Y += vector2.Y;
      var num =
          font.MeasureString(" | ").X * scale;
      // offset is a by-value copy, so advancing offset.X moves each column right without affecting
      // the caller.
      for (uint i = 0U; i < segments.Length; i++) {
        if (shadowTexts != null) {
          // Shadow text sits at the top of the box, while the main line is drawn at vector4, which
          // is shifted down.
          renderer.DrawStringAlignedColored(shadowTexts[i], position + offset, Vector2.Zero, font, scale * 0.7f,
              Color.White * opacity, Axis.Option0);
        }

        // When IsEmpty is true, the segment is drawn as a plain string. Otherwise it is drawn as
        // rich text with shapes sampled at frame.PreviousTime.
        if (segments[i].IsEmpty()) {
          renderer.DrawStringAlignedColored(segments[i].Name(), vector4 + offset, Vector2.Zero, font, scale,
              Color.White * opacity, Axis.Option0);
        } else {
          renderer.DrawRichText2D(segments[i].Name(), segments[i].GetShapesAt(frame.PreviousTime), vector4 + offset,
              Vector2.Zero, font, scale, Color.White * opacity,
              Axis.Option0);
        }

        // Advances by the same column width that MeasureWidth uses, so the drawn columns fit the
        // measured box.
        offset.X += System.Math.Max(font.MeasureString(segments[i].Name()).X,
                   shadowTexts == null ? 0f : font.MeasureString(shadowTexts[i]).X * 0.7f) *
               scale;
        // No separator follows the last column, which matches the segments.Length - 1 separators
        // counted in MeasureWidth.
        if (i != segments.Length - 1) {
          renderer.DrawStringAlignedColored(" | ", vector4 + offset, Vector2.Zero, font, scale,
              Color.White * opacity, Axis.Option0);
        }

        offset.X += num;
      }

      return vector3;
    }
  }
}
