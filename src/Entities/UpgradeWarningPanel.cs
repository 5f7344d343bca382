/*
 * A panel that shows a localized engine-upgrade warning while its SpeedGauge reports IsWarning,
 * and stays blank otherwise. The gauge reference is synchronized through a high-priority sender
 * created in Initialize. Apply rewrites the text and tint only when the warning state flips.
 */
using Callbacks;
using Protocols;
using Statistics;
using Scripting;
using Profiles;
using Layout;

namespace Entities {
  public sealed class UpgradeWarningPanel : TextWidget, IMovement, IUpdatable {
    private Sender warningSender;

    private SpeedGauge engine;

    /// <summary>
    /// Starts false, which matches the blank state set by the constructor, so Apply does nothing
    /// until the gauge first warns.
    /// </summary>
    private bool wasWarning;

    public override void Serialize(ref LqBuffer buffer) {
      buffer.PushAll(warningSender, Slot);
    }

    public override bool IsEnabled() {
      return false;
    }

    public override void Initialize() {
      base.Initialize();
      // The getter and setter cast the owner back to UpgradeWarningPanel, so for any other owner
      // type the cast yields null.
      warningSender = NetSerializers.CreateSender<SpeedGauge>(Priority.High,
          (Context owner) => (owner as UpgradeWarningPanel).engine,
          delegate(Context owner, SpeedGauge value) { (owner as UpgradeWarningPanel).engine = value; },
          FindById);
    }

    public UpgradeWarningPanel(SpeedGauge gauge) {
      engine = gauge;
      tint = Microsoft.Xna.Framework.Color.Transparent;
      SetShadowText(" ");
      SetText(" ");
    }

    public Scripting.Layer Layer() {
      return Scripting.Layer.Back;
    }

    public void Apply(UpdateContext update) {
      var isWarning = engine.IsWarning;
      if (wasWarning == isWarning) {
        return;
      }

      wasWarning = isWarning;
      // The tint changes to the gauge's caution color together with the title and body text.
      if (isWarning) {
        SetShadowText(Strings.GetText(Strings.Instance.WarningTitle).ToUpperInvariant());
        tint = SpeedGauge.CautionColor;
        SetText(Strings.GetText(Strings.Instance.WarningUpgradeEngine));
      } else {
        // The transparent tint hides the background rectangle, and the single spaces leave no
        // visible text.
        tint = Microsoft.Xna.Framework.Color.Transparent;
        SetShadowText(" ");
        SetText(" ");
      }
    }
  }
}
