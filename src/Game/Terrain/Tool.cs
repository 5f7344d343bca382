/*
 * Drives a carryable tool's labels and warning sound. Each Update reads the tool's projected
 * screen X and plays a looped warning near the left edge while the tool has no parent link. Once
 * the warning countdown has expired, Update swaps between an icon label and a warning label.
 * ResetWarning and ShouldUseAltStatus stop or restart that countdown, depending on the parent's
 * type. Subclasses set renderState and restAnimation and may replace iconLabel and warningLabel;
 * Update works on whichever pair those fields hold at the time.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Callbacks;
using Components;
using Contracts;
using Discord;
using Entities;
using Gameplay;
using Interop2;
using Layout;
using Protocols;
using Rendering;
using Scripting;
using Statistics;
using Support;

namespace Game.Terrain
{
    public class Tool : SceneObject, IUpdateListener, IShopReceiver, IEntityMover, IAnimatable, Scripting.IUpdatable, IRenderVisitor, Statistics.IDrawable
    {
        public int GetRenderLayer()
        {
            return 10;
        }

        [Browsable(false)]
        public bool SuppressWarning;

        public Kind GetKind()
        {
            return kind;
        }

        private void SetKind(Kind value)
        {
            kind = value;
        }

        protected override void OnParentChanged(IMovable parent)
        {
            base.OnParentChanged(parent);
        }

        public void PlayOpenAnimation(FrameContext frame)
        {
            renderState.Draw(TransformMatrix, frame.Input2, Permissions.Combo139);
        }

        public void PlayCloseAnimation(FrameContext frame)
        {
            renderState.Draw(TransformMatrix, frame.Input2, Permissions.Combo72);
        }

        public virtual void Update(FrameContext frame)
        {
            // In debug mode the method returns before anything else, including the kind update, so
            // labels and the warning sound stay as they were.
            if (GameContext.GetCurrent().GetDebugMode())
            {
                return;
            }
            if (frame.Input != null)
            {
                SetKind(frame.Input.GetSelectionInfo(WorldPosition));
            }
            // Past 5 on ZoomLevel all warnings stop and the looped warning sound is cut.
            if (GameContext.GetCurrent().GetViewManager().ZoomLevel > 5f)
            {
                GetTertiaryService().GetSoundHandle("toolWarningSound")?.Stop(false);
                ResetWarning();
                return;
            }
            // Under an IAffected parent the countdown is started if it is stopped. Under a Worker
            // every label is cleared each frame, and the label logic below still runs.
            if (Parent is IAffected)
            {
                ShouldUseAltStatus();
            }
            else if (Parent is Worker)
            {
                ResetWarning();
            }
            float screenX = frame.Input2.Camera.ToViewProjection(WorldPosition).X;
            // offScreen needs no parent link and a projected X below -0.85; the sound also needs X
            // of at least -1. Example: X = -0.9 plays the sound, X = -1.2 is offScreen but silent,
            // and X = -0.5 is neither.
            bool offScreen = !HasParentLink && screenX < WarningThreshold;
            if (-1f <= screenX && offScreen)
            {
                GetTertiaryService().PlaySoundByName("sfx_tool_warning", new Vector3?(WorldPosition), GetLayer(), "toolWarningSound");
            }
            lastScreenX = screenX;
            warningTimer.ApplyState(frame);
            // Labels change only after the countdown expires, and each branch returns, so at most
            // one change happens per frame: icon to warning (shown at once), nothing to warning
            // (faded in), or warning back to icon (faded in).
            if (warningTimer.IsExpired)
            {
                if (offScreen && iconLabel.IsNotHidden() && !warningLabel.IsNotHidden())
                {
                    iconLabel.Hide();
                    Attach(warningLabel);
                    warningLabel.Show();
                    RemoveBehavior(iconLabel);
                    return;
                }
                if (offScreen && !iconLabel.IsNotHidden() && !warningLabel.IsNotHidden())
                {
                    Attach(warningLabel);
                    warningLabel.BeginFadeIn();
                    return;
                }
                if (!offScreen && !iconLabel.IsNotHidden())
                {
                    if (warningLabel.Anchor != null)
                    {
                        warningLabel.Hide();
                        RemoveBehavior(warningLabel);
                    }
                    Attach(iconLabel);
                    iconLabel.BeginFadeIn();
                }
            }
        }

        /// <summary>
        /// Hides and detaches only a label that has an Anchor, so calling this when nothing is
        /// shown only stops the countdown.
        /// </summary>
        public void ResetWarning()
        {
            warningTimer.Stop();
            if (iconLabel.Anchor != null)
            {
                iconLabel.Hide();
                RemoveBehavior(iconLabel);
            }
            if (warningLabel.Anchor != null)
            {
                warningLabel.Hide();
                RemoveBehavior(warningLabel);
            }
        }

        public void ShouldUseAltStatus()
        {
            // The countdown starts only when it is not running, so calling this every frame does
            // not restart the wait.
            if (!warningTimer.IsRunning)
            {
                warningTimer.Start();
            }
        }

        protected override void OnParentAssigned(IMovable parent)
        {
        }

        protected override void OnParentRemoved(IMovable parent)
        {
            // When Removed holds, dropping plays no sound and keeps the current animation.
            if (Removed)
            {
                return;
            }
            // Plays the place sound for the tool's Kind, then returns the model to restAnimation,
            // which subclasses set in their constructors.
            GetTertiaryService().PlaySoundByName("sfx_tool_place", new Vector3?(WorldPosition), GetKind(), null);
            renderState.Play(restAnimation);
        }

        /// <summary>
        /// name picks both the emoji icon and the second animation of the warning label. Both
        /// labels start hidden, 0.6 above the tool, and the countdown starts at once, so no label
        /// appears before it first expires.
        /// </summary>
        public Tool(string name, float warningDuration) : base(false, Priority.Medium, Switch.On)
        {
            Selectable = true;
            warningCounter = 0;
            iconLabel = LabelFactory.CreateSizedEmojiLabel(name, 0.121f, new Vector4(0f, 0.015f, 0f, 0f));
            iconLabel.BaseOffset = new Vector3(0f, 0f, 0.6f);
            iconLabel.Hide();
            List<SpriteAnimation> list = new List<SpriteAnimation>
            {
                GetPrimaryService().FindNode("WarningAni"),
                GetPrimaryService().FindNode(name)
            };
            warningLabel = LabelFactory.CreateMessageLines(list);
            warningLabel.BaseOffset = new Vector3(0f, 0f, 0.6f);
            warningLabel.Hide();
            warningTimer = new Countdown(warningDuration, Priority.Low, null, false);
            warningTimer.Start();
        }

        private Countdown warningTimer;

        private Kind kind;

        protected AnimationData.Type restAnimation;

        protected FadeTransition iconLabel;

        protected FadeTransition warningLabel;

        private const float WarningThreshold = -0.85f;

        private static int warningCounter;

        protected Entry iconEntry;

        private float lastScreenX;

        private float elapsed;

        protected Vector3 iconOffset = new Vector3(0f, 0f, 1.2f);

        protected Vector3 labelOffset = new Vector3(0f, 0f, 2.4f);

        private bool pending;
    }
}
