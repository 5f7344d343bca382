/*
 * Shows a left-aligned session id line: the active host's address followed by the active screen's
 * region code character, or a masked value when GetHideSessionId is set. The suffix and the hide
 * flag used for the current text are cached. PreDraw compares them with the live values each frame
 * and rebuilds the text only when one differs. ByteSync carries the text box kind as a byte.
 */
using Microsoft.Xna.Framework;

namespace Game.Terrain
{
  public class SessionStatusPage : Components.TextEntity
  {
    protected Profiles.Sender ByteSync;
    private char sessionSuffix;
    private bool hideSessionId;
    public override void Serialize(ref Callbacks.LqBuffer q)
    {
      q.PushAll(ByteSync, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender) Slot);
    }

    public override void Initialize()
    {
      base.Initialize();
      ByteSync = Callbacks.LqFactory.Create<byte>(animationClock, delegate(Scripting.Context q)
      {
        return (byte) (int) ((Components.TextEntity) q).GetTextBox().GetKind();
      }, delegate(Scripting.Context q, byte r)
      {
        ((Components.TextEntity) q).GetTextBox().SetKind((Contracts.Kind) r, false);
      });
    }

    public SessionStatusPage() : base(Scripting.Switch.On)
    {
      textBox.SetAlignment(Contracts.Hint.Alignment.Left);
      textBox.SetShowBackground(false);
      textBox.SetShowBorder(false);
      // Positioned at a fixed spot in world space when constructed.
      this.SetPosition(new Microsoft.Xna.Framework.Vector3(7f, 1.5f, 1f));
      RefreshSessionText();
    }

    private void RefreshSessionText()
    {
      Callbacks.ServerEntry entry = Statistics.GameApp.GetActiveHost().GetServerInfo();
      // Without server info, both the text and the cached fields stay as they were, so PreDraw
      // keeps retrying for as long as the cached values differ from the live ones.
      if (entry == null)
        return;
      sessionSuffix = Statistics.GameApp.GetActiveScreen().GetRegionCode();
      hideSessionId = global::Protocols.GameContext.GetCurrent().GetHideSessionId();
      if (hideSessionId)
      {
        SetText(global::Protocols.Strings.Instance.SessionId, "{0}: XXXXX", Contracts.Axis.Option0);
      }
      else
      {
        string r = "{0}: {1}".ToUpperInvariant();
        // Passing "{0}" as the first format argument keeps that placeholder in the result. For
        // example, address "host1" with suffix 'E' gives "{0}: host1E", which SetText then fills
        // with the SessionId string.
        SetText(global::Protocols.Strings.Instance.SessionId, string.Format(r, "{0}", (object) (entry.Address + sessionSuffix.ToString())), Contracts.Axis.Option0);
      }
    }

    public override void PreDraw(Interop2.FrameContext q)
    {
      base.PreDraw(q);
      char r = Statistics.GameApp.GetActiveScreen().GetRegionCode();
      // Refreshing only on a change avoids rebuilding the text every frame.
      if (global::Protocols.GameContext.GetCurrent().GetHideSessionId() == hideSessionId && sessionSuffix == r)
        return;
      RefreshSessionText();
    }
  }
}
