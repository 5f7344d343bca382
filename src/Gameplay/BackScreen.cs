/*
 * Places a Back button at the bottom left and adds OnBack to its selection handler. OnBack resets
 * the last save size, restarts the active screen if it is ready, and ends the lobby when the
 * parent is a LobbyScreen. ByteSync carries the text box kind at high priority.
 */
using global::Screens;
using Microsoft.Xna.Framework;
using System;

namespace Gameplay
{
  public class BackScreen : BackActionButton
  {
    protected Profiles.Sender ByteSync;
    public override void Serialize(ref Callbacks.LqBuffer q)
    {
      q.PushAll(ByteSync, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Profiles.Sender) Slot);
    }

    public override void Initialize()
    {
      base.Initialize();
      ByteSync = Callbacks.LqFactory.Create<byte>(Callbacks.Priority.High, delegate(Scripting.Context q)
      {
        return (byte) (int) ((BackActionButton) q).GetTextBox().GetKind();
      }, delegate(Scripting.Context q, byte r)
      {
        ((BackActionButton) q).GetTextBox().SetKind((Contracts.Kind) r, false);
      });
    }

    public BackScreen() : base(global::Protocols.Strings.Instance.Back, null, null, Contracts.Hint.Alignment.BottomLeft, Contracts.Axis.Option2, Scripting.Switch.On, null, true, false)
    {
      // Combining delegates with + keeps any handler already set, and OnBack runs after it.
      OnSelected(OnSelected() + new Action<Statistics.UpdateContext, Worker>(OnBack));
    }

    private void OnBack(Statistics.UpdateContext q, Worker r)
    {
      // This reset runs on every Back press, even outside a lobby.
      Entities.SaveManager.ResetLastSaveSize();
      // A ready (connected) active screen is disconnected before the lobby is ended.
      if (Statistics.GameApp.GetActiveScreen() != null && Statistics.GameApp.GetActiveScreen().IsReady())
        Statistics.GameApp.GetActiveScreen().Restart();
      // Outside a LobbyScreen, only the reset and restart steps take effect.
      if (!(Parent is LobbyScreen))
        return;
      (Parent as LobbyScreen).EndLobby(q, global::Protocols.Strings.Instance.None);
    }
  }
}
