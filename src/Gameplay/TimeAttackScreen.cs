/*
 * Shows the game-mode label at the top together with a second Hint, labelled Time Attack, placed 6
 * units right of the entity. SetEnabled moves that hint again, and Draw paints it after the base
 * text. Constructing one sets the global CrossEnabled flag, and any GameModePicker built
 * afterwards limits its list to the time-attack entries.
 */
using Microsoft.Xna.Framework;

namespace Gameplay
{
  public class TimeAttackScreen : Components.TextEntity
  {
    protected Contracts.Hint TimeAttackGrid;
    public override void Serialize(ref Callbacks.LqBuffer q)
    {
      q.PushAll(xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender) Slot);
    }

    public TimeAttackScreen() : base(Scripting.Switch.On)
    {
      textBox.SetColor(textBox.GetColor());
      Attach(Contracts.Hint.Alignment.Top);
      SetText(global::Protocols.Strings.Instance.GameMode, null, Contracts.Axis.Option0, null);
      // The hint is sized 6 by 1.5, and its second argument is taken from the negated
      // IsSettingEnabled.
      TimeAttackGrid = new Contracts.Hint(new Microsoft.Xna.Framework.Vector2(6f, 1.5f), !Profiles.GameplayScreen.IsSettingEnabled());
      TimeAttackGrid.SetAlignment(Contracts.Hint.Alignment.Right);
      TimeAttackGrid.SetAxis(Contracts.Axis.Option1);
      TimeAttackGrid.SetText(global::Protocols.Strings.GetText(global::Protocols.Strings.Instance.TimeAttackMode));
      TimeAttackGrid.SetPosition(WorldPosition + new Microsoft.Xna.Framework.Vector3(6f, 0.0f, 0.0f));
      // The flag is left set after construction. Nothing here clears it.
      Statistics.GameApp.CrossEnabled = true;
    }

    public override void SetEnabled(bool q)
    {
      base.SetEnabled(q);
      // Repeats the constructor's offset so the hint follows WorldPosition at this point.
      TimeAttackGrid.SetPosition(WorldPosition + new Microsoft.Xna.Framework.Vector3(6f, 0.0f, 0.0f));
    }

    public override void Draw(Interop2.FrameContext q)
    {
      base.Draw(q);
      TimeAttackGrid.Draw(q);
    }
  }
}
