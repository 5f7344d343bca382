/*
 * Shows a player's network delay as text, refreshed each time refreshTimer expires. A warning or
 * disconnected icon is appended for slow or lost connections. The two icon lists are static: the
 * first instance fills them from named nodes, and every later instance shares them.
 */
using System.Collections.Generic;
using Callbacks;
using Contracts;
using Discord;
using Entities;
using Profiles;
using Protocols;
using Microsoft.Xna.Framework;

namespace Presentation {
    internal class ConnectionStatusNode : RichText {
        private static List<SpriteAnimation> warningIcons = new List<SpriteAnimation>();

        private static List<SpriteAnimation> disconnectedIcons = new List<SpriteAnimation>();

        private int playerIndex;

        private Countdown refreshTimer = new Countdown(3f, Priority.Low, null, false);

        /// <summary>
        /// Placeholder text shown until the first refresh.
        /// </summary>
        public ConnectionStatusNode(int playerIndex) : base(new ShapeTimeline("000ms   ", ConnectionStatusNode.warningIcons), false) {
            this.playerIndex = playerIndex;
            this.refreshTimer.Reset(true);
            if (ConnectionStatusNode.disconnectedIcons.Count == 0) {
                lock (ConnectionStatusNode.disconnectedIcons) {
                    ConnectionStatusNode.warningIcons.Add(GameContext.GetCurrent().GetScreenManager().FindNode("WarningAni"));
                    ConnectionStatusNode.disconnectedIcons.Add(GameContext.GetCurrent().GetScreenManager().FindNode("NoConnection"));
                }
            }
        }

        public override bool Update(GameTime gameTime, Controller controller) {
            this.refreshTimer.Update(gameTime);
            if (this.refreshTimer.IsExpired) {
                this.refreshTimer.Stop();
                this.refreshTimer.Start();
                double ping = NetworkReplicator.GetCurrentGameState().AverageDelta(this.playerIndex);
                if (ping < 0.0) {
                    this.Text.Name("");
                }
                else if (ping < 1000.0) {
                    if (ping > 500.0) {
                        this.Text.Name($"{(int)ping}ms{"\ue001"} ");
                        this.Text.Shapes(ConnectionStatusNode.warningIcons);
                    }
                    else {
                        // At or below 500 only the text changes; the shape list keeps whatever the
                        // last slow reading set.
                        this.Text.Name($" {(int)ping}ms ");
                    }
                }
                else {
                    this.Text.Name(" >1s" + "\ue001" + " ");
                    this.Text.Shapes(ConnectionStatusNode.disconnectedIcons);
                }
            }
            return base.Update(gameTime, controller);
        }
    }
}
