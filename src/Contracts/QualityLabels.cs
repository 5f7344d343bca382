/*
 * Maps each render quality to a localized label one level above its own name. Disabled shows the
 * very-low text, Minimal the low text, and so on up to High showing exquisite, while Ultra reuses
 * the exquisite text followed by " 2".
 */
using System;
using Protocols;
using Support;

namespace Contracts
{
    internal static class QualityLabels
    {
        public static string QualityName(this BlueprintRenderer.RenderQuality quality)
        {
            switch (quality)
            {
                case BlueprintRenderer.RenderQuality.Disabled: return Strings.GetText(Strings.Instance.VeryLow);
                case BlueprintRenderer.RenderQuality.Minimal: return Strings.GetText(Strings.Instance.Low);
                case BlueprintRenderer.RenderQuality.Low: return Strings.GetText(Strings.Instance.Medium);
                case BlueprintRenderer.RenderQuality.Medium: return Strings.GetText(Strings.Instance.High);
                case BlueprintRenderer.RenderQuality.High: return Strings.GetText(Strings.Instance.Exquisite);
                case BlueprintRenderer.RenderQuality.Ultra: return Strings.GetText(Strings.Instance.Exquisite) + " 2";
            }
            // Any value outside the six handled cases throws.
            throw new ArgumentOutOfRangeException();
        }
    }
}
