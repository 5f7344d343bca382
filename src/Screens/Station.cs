/*
 * A station area that owns engine and wagon shelves, a distance selector, two stand-here hints and
 * a robot. The shelves and selector are created in AttachChildren. Place spawns a StationBuilder,
 * which calls UpdateLayout every update to move the hints and bounds to the tile and to let the
 * master activate the station and show the intro once. Place also puts the robot, speaker and
 * shelves at positions relative to tile.X plus stationOffset. BuildGrid resets the station and
 * returns a new grid of empty tiles. The active flag and robot reference are synced through
 * activeSync and promptSync. Apply copies the distance selector's value into the first train.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Entities;
using Game.Terrain;
using Gameplay;
using Wagons;

namespace Screens
{
    public sealed class Station : Scripting.Context, Entities.IEntityBehavior, Layout.IAnimatable, Scripting.IUpdatable, Rendering.IRenderVisitor, Layout.IMovement, Rendering.IRenderContext
    {
        private Profiles.Sender activeSync;

        private Contracts.Hint continueHint;

        private Contracts.Hint lobbyHint;

        private Statistics.DistanceSelector distanceSelector;

        private Wagons.Wagon slot;

        private Rendering.ControlBase grid;

        private Microsoft.Xna.Framework.Vector3 center;

        private Microsoft.Xna.Framework.Vector3 extent;

        /// <summary>
        /// Written only through SetStationActive, which also touches activeSync.
        /// </summary>
        private bool isActive;

        private bool introShown;

        private Wagons2.Robot robot;

        protected Profiles.Sender promptSync;

        private Gameplay.Post enginePost;

        private Gameplay.Post wagonPost;

        /// <summary>
        /// The column offset from the placed tile used for the shelves, the selector, the layout
        /// centre and the grid overlay.
        /// </summary>
        private int stationOffset = 5;

        private int lastX;

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(activeSync, promptSync, Slot);
        }

        public Scripting.Layer Layer()
        {
            return Scripting.Layer.Front;
        }

        public Contracts.Hint GetContinueHint()
        {
            return continueHint;
        }

        public Contracts.Hint GetLobbyHint()
        {
            return lobbyHint;
        }

        public Wagons.Wagon GetSlot()
        {
            return slot;
        }

        public void SetSlot(Wagon wagon)
        {
            slot = wagon;
        }

        public Discord.MeshBuilder GetStaticMesh()
        {
            return null;
        }

        private bool GetStationActive()
        {
            return isActive;
        }

        private void SetStationActive(bool active)
        {
            isActive = active;
            // Every change to the flag is followed by activeSync.Remove(this), just as robot
            // changes are followed by promptSync.Remove(this).
            activeSync.Remove(this);
        }

        public bool IsActiveNow()
        {
            return GetStationActive();
        }

        public override void Initialize()
        {
            // Received values go through SetStationActive, the same path local changes use.
            activeSync = Callbacks.LqFactory.Create<bool>(Callbacks.Priority.Low, (Scripting.Context owner) => (owner as Station).GetStationActive(), delegate (Scripting.Context owner, bool value)
            {
                (owner as Station).SetStationActive(value);
            });
            promptSync = Statistics.NetSerializers.CreateSender<Wagons2.Robot>(Callbacks.Priority.Low, (Scripting.Context owner) => (owner as Station).robot, delegate (Scripting.Context owner, Wagons2.Robot value)
            {
                (owner as Station).robot = value;
            }, new Func<int, Scripting.Context>(this.FindById));
            base.Initialize();
        }

        public Station() : base(Scripting.Switch.On)
        {
            // The initial bounds run from (-10, -5, 0.1) to (30, 35, 0.1); extent.Z is 0, so the
            // box is flat.
            center = new Vector3(10f, 15f, 0.1f);
            extent = new Vector3(20f, 20f, 0f);
            lastX = -1;
            continueHint = new Contracts.Hint(true);
            lobbyHint = new Contracts.Hint(true);
            RefreshHintTexts();
        }

        protected override void AttachChildren(bool enabled)
        {
            base.AttachChildren(enabled);
            if (enabled)
            {
                // When credits are shown, the engine shelf is the limited variant.
                if (Protocols.GameContext.GetCurrent().GetShowCredits())
                {
                    enginePost = new Gameplay.LimitedEngineShelf();
                }
                else
                {
                    enginePost = new Gameplay.EngineShelf();
                }
                base.AddChild(enginePost);
                wagonPost = new WagonShelf();
                this.AddChild(wagonPost);
                distanceSelector = new Statistics.DistanceSelector();
                this.AddChild(distanceSelector);
            }
        }

        public bool CanPlace()
        {
            return false;
        }

        public Microsoft.Xna.Framework.BoundingBox GetBounds()
        {
            return new Microsoft.Xna.Framework.BoundingBox((center - extent), (center + extent));
        }

        public Rendering.ControlBase BuildGrid(Effects.Train train, Contracts.Kind style)
        {
            // The grid is cleared and the station reset before the new layout is built, so a
            // failed build leaves grid null.
            this.grid = null;
            ResetStation();
            // The extent is 20 by 20, so the grid is 20 by 20, and every cell is an EmptyTile
            // holding its own coordinates.
            Rendering.ControlBase layout = new Rendering.ControlBase((int)extent.X, (int)extent.Y, true, Contracts.Kind.Option0);
            for (int x = 0; x < layout.Width(); x++)
            {
                for (int y = 0; y < layout.Height(); y++)
                {
                    layout.SetTile(x, y, new Screens.EmptyTile(new Discord.GridPoint2(x, y)));
                }
            }
            layout.Style = style;
            // Offsets the grid overlay by stationOffset along x, matching the shelf column.
            layout.Overlay = new App.Contracts.GridBounds((Protocols.Scalar)stationOffset, Protocols.Scalar.Zero());
            grid = layout;
            return layout;
        }

        public void ResetStation()
        {
            this.SetStationActive(false);
            // These shelves are assumed to exist because OnActiveChanged creates them.
            this.enginePost.ResetToFirstPage();
            this.wagonPost.ResetToFirstPage();
            // The robot is put to sleep before its reference is dropped, and the sender is touched
            // so the cleared reference is synced.
            if (robot != (Scripting.Context)null)
            {
                this.robot.SetAwake(false);
                this.robot = null;
                this.promptSync.Remove(this);
            }
        }

        public void Place(Gameplay.Character character, Discord.GridPoint2 tile)
        {
            // The builder is added first; its updates drive UpdateLayout for this tile and
            // character.
            this.AddChild(new StationBuilder(tile, this, character));
            robot = new Wagons2.Robot(false);
            promptSync.Remove(this);
            RadioSpeaker speaker = new RadioSpeaker();
            this.AddChild(speaker);
            this.AddChild(robot);
            // The speaker is parented to the robot only after both are children of the station.
            speaker.Parent = robot;
            // The robot starts 13 columns right of the tile at y -1 and drifts diagonally toward
            // smaller x and y.
            robot.Position2 = new Microsoft.Xna.Framework.Vector3((tile.X + 13f), -1f, 0f);
            robot.Drift(new Microsoft.Xna.Framework.Vector3(-0.7f, -0.7f, 0f));
            robot.UpdateFacing();
            // For tile.X 30, the shelves and selector sit at x 35, with the engine shelf at y 16,
            // the wagon shelf at y 11 and the selector at y 19.
            this.enginePost.Position2 = new Microsoft.Xna.Framework.Vector3((tile.X + this.stationOffset), 16f, 0f);
            enginePost.RequestRefresh();
            this.wagonPost.Position2 = new Microsoft.Xna.Framework.Vector3((tile.X + this.stationOffset), 11f, 0f);
            wagonPost.RequestRefresh();
            distanceSelector.Position2 = new Microsoft.Xna.Framework.Vector3((tile.X + this.stationOffset), 19f, 0f);
        }

        public void UpdateLayout(Discord.GridPoint2 tile, Gameplay.Character character)
        {
            // The station column, e.g. tile.X 30 gives 35.
            float x = tile.X + this.stationOffset;
            if (lastX != x)
            {
                continueHint.SetSize(new Microsoft.Xna.Framework.Vector2(5.5f, 2.5f));
                continueHint.SetPosition(new Microsoft.Xna.Framework.Vector3((tile.X - 1), tile.Y, 0f));
                // Only the centre moves; the extent stays 20, so the bounds become a 40-by-40 box
                // around (x, tile.Y).
                center = new Microsoft.Xna.Framework.Vector3(x, tile.Y, 0f);
                lobbyHint.SetPosition(new Microsoft.Xna.Framework.Vector3(x, 0f, 0f));
                lobbyHint.SetSize(new Microsoft.Xna.Framework.Vector2(9f, 2.5f));
                RefreshHintTexts();
                System.Collections.Generic.List<Rendering.IRenderPass> renderPasses = listeners;
                if (renderPasses == null)
                {
                }
                else
                {
                    // Marks this station dirty in each listening render pass so they pick up the
                    // moved bounds and hints.
                    Support.ObjectLookup.ForEach<Rendering.IRenderPass, Station>(renderPasses, (Rendering.IRenderPass pass, Station visited) => pass.TrackDirty(visited), this);
                }
            }
            // Only the master activates; introShown keeps the introduction to one per station, and
            // it also needs both shelves to exist.
            if (!this.GetStationActive() && this.IsMaster)
            {
                this.SetStationActive(true);
                if (!this.introShown)
                {
                    this.introShown = true;
                    if (this.enginePost != (Scripting.Context)null && this.wagonPost != (Scripting.Context)null)
                    {
                        base.AddChild(new Components.SandboxIntroduction(this.enginePost.Position2, this.wagonPost.Position2));
                    }
                }
            }
        }

        public void Draw(Interop2.FrameContext frame)
        {
            // Hints are drawn only when the zoom level is positive.
            if (frame.Input2.ZoomLevel > 0f)
            {
                this.lobbyHint.Draw(frame);
                this.continueHint.Draw(frame);
            }
        }

        private void RefreshHintTexts()
        {
            this.continueHint.SetText(Protocols.Strings.GetText(Protocols.Strings.Instance.ContinueStandHere), null);
            this.lobbyHint.SetText(Protocols.Strings.GetText(Protocols.Strings.Instance.LobbyStandHere), null);
            this.GetLobbyHint().SetTextOffset(9f, 0.5f);
        }

        public void PreDraw(Interop2.FrameContext frame)
        {
            if (this.robot != (Scripting.Context)null)
            {
                // The label appears when the first train lacks a complete set and hides once it
                // has one; an already-shown label is left as is.
                if (!frame.Input.Tracks[0].HasCompleteSet())
                {
                    if (!this.robot.textLabel.IsShown())
                    {
                        this.robot.SetLabelText(Protocols.Strings.GetText(Protocols.Strings.Instance.CraftingBoxAndTankWagonNeededToContinue));
                        this.robot.textLabel.Show();
                        return;
                    }
                }
                else
                {
                    this.robot.textLabel.Hide();
                }
            }
        }

        public void Prepare(Statistics.UpdateContext context)
        {
        }

        public void Apply(Statistics.UpdateContext context)
        {
            // With no trains, nothing is recorded.
            if (context.Input.Tracks.Count != 0)
            {
                Effects.Train train = context.Input.Tracks[0];
                // A sample is recorded only while the selector is usable and its value differs
                // from the train's last record, so an unchanged choice is not recorded again each
                // update.
                if (this.distanceSelector.ApplyAnimations() && this.distanceSelector.SelectedValue() != train.GetLastSpeedRecord())
                {
                    train.RecordSpeedSample(this.distanceSelector.SelectedValue());
                }
            }
        }

        public void SetHintAlpha(float alpha, bool lobby)
        {
            // Exactly one hint can be visible; the other is always cleared to alpha 0 and hidden.
            if (lobby)
            {
                this.lobbyHint.SetAlpha(alpha);
                this.lobbyHint.SetVisible((alpha > 0f));
                this.continueHint.SetAlpha(0f);
                this.continueHint.SetVisible(false);
            }
            else
            {
                this.continueHint.SetAlpha(alpha);
                this.continueHint.SetVisible((alpha > 0f));
                this.lobbyHint.SetAlpha(0f);
                this.lobbyHint.SetVisible(false);
            }
            if (alpha > 0f)
            {
                // The confirm sound is tagged "uiConfirm" so the alpha-0 path can stop it by that
                // tag.
                Protocols.GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_UI_confirm", null, Contracts.Kind.Option0, "uiConfirm");
                return;
            }
            Protocols.GameContext.GetCurrent().GetUserSession().StopSoundByName("uiConfirm");
        }
    }
}
