/*
 * Shows a tutorial ready-check panel and waits for players to confirm with the accept button. The
 * constructor keeps only the workers whose stateMachine slot is not active. It builds a centred
 * panel with a title, the given message, one status label per kept player and an accept prompt.
 * Initialize marks every kept player not ready. Update then polls each player's controller,
 * records readiness and sets the player's work site to Ready. With no network, the screen closes
 * once every local entry is true. With a network, it closes when the controller or its view
 * reports it is not running, and when all networked players are ready it pauses the room
 * connection.
 */
using Callbacks;
using Contracts;
using Discord;
using Effects;
using GameEngine;
using GameEngine.Network;
using Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using System.Collections.Generic;
using System.Linq;

namespace Entities
{
    public class ReadyCheckScreen : OptInPanel
    {
        public ReadyCheckScreen(List<Worker> workers, ShapeTimeline message, IController network = null)
        {
            this.network = network;
            TransitionOnTime = 0.5f;
            // Workers whose stateMachine slot is active are left out, so they get no label and are
            // never waited for.
            this.players = workers.Where(delegate (Worker worker)
            {
                return !((ComponentSlot<Worker>)worker.stateMachine).IsActive();
            }).ToList<Worker>();
            // Two spacing vectors: the first doubles BorderWidth on three components with 0.15 on
            // the last and pads the message; the second uses BorderWidth except for a zero second
            // component and pads the status row.
            Vector4 vector = new Vector4(2f * MenuFactory2.BorderWidth, 2f * MenuFactory2.BorderWidth, 2f * MenuFactory2.BorderWidth, 0.15f);
            Vector4 vector2 = new Vector4(MenuFactory2.BorderWidth, 0f, MenuFactory2.BorderWidth, MenuFactory2.BorderWidth);
            // The root panel is centred on both axes and starts with the Tutorial title label
            // drawn on PanelColor.
            NodeBuilder panel = NodeBuilder.CreateStyled(null, new Vector4?(new Vector4(0f, 0.015f, 0.015f, 0f)), null, null, null, null, new Align?(Align.CenterV | Align.CenterH), new AxisMatch?(AxisMatch.None), null, null)
                .WithStyle(new TextLabel(Strings.GetText(Strings.Instance.Tutorial), false), new Vector4?(new Vector4(0.015f)), new Vector4?(new Vector4(0f, 0f, 0f, 0.01f)), new Color?(MenuFactory2.PanelColor), null, null, null, null, null, null, new float?(TextScale), false);
            // The message row pairs the rich-text message with a spacer 0.8 wide.
            StackPanel messageRow = (StackPanel)NodeBuilder.Create()
                .WithStyle(new RichText(message, false), new Vector4?(vector), null, null, null, null, null, null, null, new bool?(true), new float?(TextScale))
                .WithStyle(new Spacer(new Vector2(0.8f, 0f)), null, null, null, null, null, null, null, null);
            panel = panel.WithStyle(messageRow, null, null, new Color?(MenuFactory2.OverlayColor), null, null, null, null, null, null, null, null, null);
            // The status row places the per-player labels side by side on the left and the
            // accept-button prompt on the right.
            StackPanel statusRow = (StackPanel)NodeBuilder.CreateToggle()
                .WithStyle((StackPanel)NodeBuilder.Create().WithChildren(this.players.Select(this.CreateLabel)), null, null, null, null, null, null, new Align?(Align.Left | Align.CenterV), new AxisMatch?(AxisMatch.None), new Stacking?(Stacking.Horizontal), null, null, null)
                .WithStyle(new RichText(Strings.BuildPromptForCurrentGroups(Strings.GetText(Strings.Instance.BtnAccept), new ControllerState.Button[1]
                {
                    ControllerState.Button.MenuAccept
                }), false), null, null, null, null, null, null, new Align?(Align.Right | Align.CenterV), new AxisMatch?(AxisMatch.None), null, new float?(TextScale));
            panel = panel.WithStyle(statusRow, new Vector4?(vector2), null, new Color?(MenuFactory2.OverlayColor), null, null, null, null, null, null, null, null, null);
            this.AddChild((StackPanel)panel);
            // With AutoClose off, this screen closes only through the ExitScreen calls in Update.
            this.AutoClose = false;
        }

        public override void Initialize()
        {
            // Update and ReadyStatusLabel.Draw index readyStates by worker without checking, so
            // every kept player must be entered here before they run.
            foreach (Worker worker in this.players)
            {
                this.readyStates[worker] = false;
            }
            base.Initialize();
        }

        public override void Unload()
        {
            base.Unload();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            foreach (Worker summonee in this.players)
            {
                // Players with no assigned controller are skipped. For the others, a held
                // MenuAccept is consumed, so one press is not read again later.
                if (summonee.GetAssignedController() != null && summonee.GetAssignedController().ConsumeHeld(ControllerState.Button.MenuAccept, false))
                {
                    // The sound plays only on the change from not ready to ready, so repeated
                    // presses are silent. Nothing here sets a player back to false.
                    if (!this.readyStates[summonee])
                    {
                        GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_UI_hover", null, Kind.Option0, null);
                    }
                    this.readyStates[summonee] = true;
                    summonee.FindCurrentWorkSite().SetState(NetworkPlayerState.Ready);
                }
            }
            if (this.network == null)
            {
                // All returns true on an empty dictionary, so if every worker was filtered out the
                // screen closes on its first Update.
                if (this.readyStates.Values.All(ready => ready))
                {
                    this.ExitScreen();
                }
            }
            else
            {
                ServerEntry networkNode = this.network.CreateView();
                // If the controller is not ready or gives no view, the screen closes and the rest
                // of the network handling is skipped.
                if (!this.network.IsReady() || networkNode == null)
                {
                    this.ExitScreen();
                    return;
                }
                // A connection in any state other than Running closes the screen, but without a
                // return, so the pending check below still runs in this frame.
                if (networkNode.Connection != RunState.Running)
                {
                    this.ExitScreen();
                }
                if (this.network.HasPending())
                {
                    var networkedPlayers = this.network.GetPlayers();
                    // allReady starts true and is cleared by any player not in the Ready state, so
                    // an empty player list also counts as all ready.
                    bool allReady = true;

                    foreach (var player in networkedPlayers)
                    {
                        if (player.State != NetworkPlayerState.Ready) allReady = false;
                    }
                    if (allReady)
                    {
                        // The connection is marked Paused and pushed through UpdateRoom. A later
                        // view that reports this state closes the screen through the Running check
                        // above.
                        networkNode.Connection = RunState.Paused;
                        this.network.UpdateRoom(networkNode);
                    }
                }
            }
        }

        private ReadyStatusLabel CreateLabel(Worker worker)
        {
            return new ReadyStatusLabel(worker, this);
        }

        /// <summary>
        /// One scale shared by the title, message, prompt and every status label.
        /// </summary>
        private const float TextScale = 1.5f;

        private List<Worker> players = new List<Worker>();

        /// <summary>
        /// IdentityComparer keys the dictionary on the worker instance, not on any equality the
        /// Worker type defines.
        /// </summary>
        private Dictionary<Worker, bool> readyStates = new Dictionary<Worker, bool>(IdentityComparer<Worker>.Instance);

        private IController network;

        private class ReadyStatusLabel : LayoutElement
        {
            public ReadyStatusLabel(Worker worker, ReadyCheckScreen owner)
            {
                this.worker = worker;
                this.owner = owner;
                // Padding on the Z component separates neighbouring labels in the horizontal row.
                this.Padding.Z = MenuFactory2.BorderWidth;
            }

            public override Vector2 Measure(LayoutElement.LayoutContext context)
            {
                // The size is taken from the cross variant of the text, scaled by MinimumStep
                // times TextScale. The check variant drawn when ready is not measured separately.
                return LanguageExtensions.MeasureText(this.font, "\uE000 ×") * LayoutElement.MinimumStep * TextScale;
            }

            public override void Draw(OverlayRenderer renderer, GameTime gameTime, Vector2 position, float scale)
            {
                // The local ready flag is the default. With a network, a PlayerInfo found for this
                // worker replaces it with that player's network state.
                bool flag = this.owner.readyStates[this.worker];
                if (this.owner.network != null)
                {
                    PlayerInfo info = this.worker.GetWorkerIds(this.owner.network.GetPlayers());
                    if (info != null)
                    {
                        flag = (info.State == NetworkPlayerState.Ready);
                    }
                }
                // Not ready draws the text ending in a red cross and ready draws it ending in a
                // green check. Both pass the worker's body sprite as the text's single entry.
                if (!flag)
                {
                    renderer.DrawRichText2D("\uE000 ×", new List<Entry>
                    {
                        this.worker.GetBodySprite()
                    }, position, Vector2.Zero, this.font, LayoutElement.MinimumStep * TextScale, Color.Red, Axis.Option0);
                    return;
                }
                renderer.DrawRichText2D("\uE000 ✓", new List<Entry>
                {
                    this.worker.GetBodySprite()
                }, position, Vector2.Zero, this.font, LayoutElement.MinimumStep * TextScale, Color.Green, Axis.Option0);
            }

            private ReadyCheckScreen owner;

            private Worker worker;

            /// <summary>
            /// The font is taken from the screen manager when the label is created.
            /// </summary>
            private SpriteFont font = GameContext.GetCurrent().GetScreenManager().Font();
        }
    }
}
