/*
 * A non-selectable shop item that draws a row of six totem slots from the player's progress. Each
 * slot shows its totem model if the matching flag is set. Otherwise it shows the question-mark
 * model, except that the first missing slot shows the seventh totem when the Option6 flag is set.
 * The seven totem models are loaded once into a static list by the first constructor. Progress is
 * read through an entity filter created in OnAttached, and nothing is drawn until a PlayerProgress
 * entity exists.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Screens;
using Gameplay;

namespace Wagons2
{
    public class Totem : Gameplay.ShopItem
    {
        private Scripting.EntityFilter<Profiles.PlayerProgress> progressFilter;

        /// <summary>
        /// Shared by all totems and filled only while null, so later instances reuse the same seven
        /// models.
        /// </summary>
        private static System.Collections.Generic.List<Contracts.ModelAsset> totemModels;

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(OwnerSync, SlotSync, QuantitySync, PlacedSync, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slots);
        }

        private float spacing = 1f;

        private float startOffset = -0.5f;

        public Totem(Screens.StandScreen screen) : base(new Profiles.Shape(0.5f, 0.5f, 0f, 0f), screen, 1)
        {
            if (totemModels == null)
            {
                totemModels = new System.Collections.Generic.List<Contracts.ModelAsset>();
                totemModels.Add(((Components.SceneObject)this).GetPrimaryService().LoadModel("Totem_1"));
                totemModels.Add(((Components.SceneObject)this).GetPrimaryService().LoadModel("Totem_2"));
                totemModels.Add(((Components.SceneObject)this).GetPrimaryService().LoadModel("Totem_3"));
                totemModels.Add(((Components.SceneObject)this).GetPrimaryService().LoadModel("Totem_4"));
                totemModels.Add(((Components.SceneObject)this).GetPrimaryService().LoadModel("Totem_5"));
                totemModels.Add(((Components.SceneObject)this).GetPrimaryService().LoadModel("Totem_6"));
                totemModels.Add(((Components.SceneObject)this).GetPrimaryService().LoadModel("Totem_7"));
            }
            // The per-instance question-mark model, drawn for slots whose flag is missing.
            renderState = ((Components.SceneObject)this).GetPrimaryService().LoadModel("Question_1");
        }

        private Profiles.PlayerProgress GetProgress()
        {
            if (this.progressFilter.Items.Count > 0)
            {
                // Uses the first matching entity; with none, Remove draws nothing.
                return this.progressFilter.Items.First<Profiles.PlayerProgress>();
            }
            return null;
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // GetProgress reads this filter, so drawing depends on OnAttached having run.
            progressFilter = CreateFilter<Profiles.PlayerProgress>(false);
            progressFilter.Refresh();
        }

        public override void Add(Interop2.FrameContext frame)
        {
            // Only the seventh model is advanced each frame, and base.Add is not called.
            totemModels[6].Update(frame.Time);
        }

        public override bool Selectable
        {
            get { return false; }
        }

        public override Components.SceneObject FindSelectableRoot()
        {
            return null;
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        /// <summary>
        /// Slot i draws totemModels[i], so Option7 maps to Totem_6; Option6 is not a slot and
        /// instead chooses the seventh model for a missing slot.
        /// </summary>
        private static List<Contracts.Kind> progressFlags = new List<Contracts.Kind>
        {
            Contracts.Kind.Option1,
            Contracts.Kind.Option2,
            Contracts.Kind.Option3,
            Contracts.Kind.Option4,
            Contracts.Kind.Option5,
            Contracts.Kind.Option7
        };

        public override void Remove(Interop2.FrameContext frame)
        {
            Profiles.PlayerProgress progress = this.GetProgress();
            if (progress != (Scripting.Context)null)
            {
                Matrix transform = this.TransformMatrix;
                Vector3 translation = transform.Translation;
                bool showBonus = progress.HasFlag(Contracts.Kind.Option6);
                for (int i = 0; i < progressFlags.Count; i++)
                {
                    // x runs from -2.5 for i=0 to 2.5 for i=5 in steps of 1, centred on the item's
                    // translation.
                    transform.Translation = translation + new Vector3(startOffset + (spacing * (i - 2)), 0f, 0f);
                    Contracts.Permissions permissions = Contracts.Permissions.Option4;
                    if (!progress.HasFlag(progressFlags[i]))
                    {
                        if (showBonus)
                        {
                            // showBonus is cleared after one use, so at most one missing slot
                            // shows the seventh totem and the rest show question marks.
                            totemModels[6].Draw(transform, frame.Input2, permissions);
                            showBonus = false;
                        }
                        else
                        {
                            renderState.Draw(transform, frame.Input2, permissions);
                        }
                    }
                    else
                    {
                        totemModels[i].Draw(transform, frame.Input2, permissions);
                    }
                }
            }
        }
    }
}
