/*
 * Defines an achievement trigger, a conveyor that places units, and a factory plus localized names
 * for imported asset definitions. AchievementTrigger and Conveyor do their work in Resize.
 * Conveyor keeps beginPos in step with other peers through a sender built in Initialize, so
 * Initialize must run before Serialize. Resolved.Create chooses a concrete asset from a type word
 * and fills in the shared fields.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Callbacks;
using GameEngine;
using Gameplay;
using Layout;
using Profiles;
using Protocols;
using Scripting;
using Statistics;


namespace Presentation {
	/// <summary>
	/// Unlocks the underwater stage achievement (_03_05_DIVE_MASTER) on every update unless replayed.
	/// </summary>
	public class AchievementTrigger : Context, IScalable, IUpdatable {
		/// <summary>
		/// Reports a scale of zero.
		/// </summary>
		public int Scale() {
			return 0;
		}

		public void Resize(UpdateContext cbp) {
			// Replayed runs skip the unlock, so only a live update grants the achievement.
			if (!IsReplayed) {
				GameContext.GetCurrent().GetSaveManager().UnlockAchievement(AchievementID._03_05_DIVE_MASTER);
			}
		}

		public AchievementTrigger() : base(Switch.On) {

		}
	}
    public class Conveyor : Context, IScalable, IUpdatable
    {
		/// <summary>
		/// Created in Initialize with a getter and setter for beginPos, so it stays null until
		/// then.
		/// </summary>
		private Sender positionSender;

		private Vector3 beginPos;

		public override void Serialize(ref LqBuffer buffer) {
			buffer.PushAll(positionSender, (Sender)Slot);
		}

		public override void Initialize() {
			base.Initialize();
			// The lambdas cast the entity to Conveyor to read or write beginPos on whichever
			// instance the sender is handling.
			positionSender = LqFactory.Create<Vector3>(Priority.Medium, entity => (entity as Conveyor).beginPos, (entity, value) => (entity as Conveyor).beginPos = value);
		}

		public Conveyor(Vector3 set): base(Switch.On)
        {
			beginPos = set;
		}

		public int Scale() 
		{
			return 0;
		}

        public void Resize(UpdateContext context)
        {
			// X drops by one for each unit before it is placed. Example: three units with X at 5
			// place them at X 4, 3 and 2, and X ends at 2.
			foreach (Worker worker in context.Input.GetUnits())
            {
				beginPos.X--;
				// Z does not change inside the loop, so every unit in one pass takes the same
				// branch.
				if (beginPos.Z >= 0f)
                {
					worker.isDisabled = false;
					if (worker.IsActive) {
						worker.Position2 = beginPos;
                    }
                }else
                {
					worker.isDisabled = true;

				}
            }
			// Ends by calling SetAwake(false) after a single pass over the units.
			SetAwake(false);
        }
    }
}

namespace Support {
    public abstract class Resolved
    {
        public string Id;
        public Strings.Instance SecondaryTag;
        public Strings.Instance PrimaryTag;
        public int Level;

        /// <summary>
        /// Matching ignores case, so "Emitter" and "EMITTER" both build EmitterSettings; unknown
        /// types are logged and give null, while "tool", "explosion" and "sticker" throw.
        /// </summary>
        public static Resolved Create(string info, string resource, Strings.Instance primaryTag, Strings.Instance secondaryTag, int level)
        {
            Resolved asset;
            switch (info.ToLower())
            {
                case "emitter":
                    asset = new EmitterSettings();
                    break;
                case "physical":
                    asset = new Presentation.ItemDefinition();
                    break;
                case "tool":
                    throw new Exception();
                case "explosion":
                    throw new Exception();
                case "sticker":
                    throw new Exception();
                default:
                    Log.Write("Failed to import GAS asset with id " + resource + " and unkown type " + info, Log.LogLevel.Info);
                    return null;
            }
            // Only reached for the two types that are built, so the shared fields are set after
            // the concrete type is chosen.
            asset.Level = level;
            asset.PrimaryTag = primaryTag;
            asset.SecondaryTag = secondaryTag;
            asset.Id = resource;
            return asset;
        }


        /// <summary>
        /// Each overload sets a named property from a typed value and returns a bool.
        /// </summary>
        public abstract bool SetValue(string type, int val);
        public abstract bool SetValue(string type, bool val);
        public abstract bool SetValue(string type, float val);
        public abstract bool SetValue(string type, Microsoft.Xna.Framework.Vector3 val);
        public abstract bool SetValue(string type, Microsoft.Xna.Framework.Color val);
        public abstract bool SetValue(string type, string val);
        public abstract bool SetValue(string type, System.Collections.Generic.List<string> val);
        public abstract bool SetValue(string type, Resolved val);
    }
    public static class GasKindExtensions
    {
		/// <summary>
		/// Maps the three known phase kinds to localized text; any other value gives an empty
		/// string.
		/// </summary>
		public static string GetDisplayName(this PhaseKind kind)
		{
			switch (kind)
			{
				case (PhaseKind.Option0):
					return Strings.GetText(Strings.Instance.None);
				case (PhaseKind.Option1):
					return Strings.GetText(Strings.Instance.SteamNameInBubble);
				case (PhaseKind.Option2):
					return Strings.GetText(Strings.Instance.SteamNameInWindow);
				default:
					return string.Empty;
			}
		}
	}
}
