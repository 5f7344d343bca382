/*
 * Base class for power-ups with a three-step lifecycle driven by Update: an Idle ability is begun
 * on its first Update, a Started one is left to subclasses, and a Finished one is destroyed on its
 * next Update. Subclasses supply DisplayName and GetAssetPath, from which CreateEntry and GetTitle
 * build the menu entry and label.
 */
using Discord;
using Effects;
using Protocols;
using Scripting;
using Statistics;
using System;
using System.Collections.Generic;

namespace Profiles
{
    public abstract class Ability : Context
    {
        public enum AbilityState
        {
            Idle,
            Started,
            Finished,
        }

        /// <summary>
        /// ContainsAbility scans this shared list; being static, the check is not tied to any one
        /// instance.
        /// </summary>
        private static List<Ability> abilities = new List<Ability>();

        private AbilityState state;

        public AbilityState GetState()
        {
            return state;
        }

        protected void SetState(AbilityState value)
        {
            state = value;
        }

        public abstract string DisplayName();

        public Pair<string, Entry> CreateEntry()
        {
            return PairFactory.Create<string, Entry>(DisplayName(), LoadAsset());
        }

        public Entry LoadAsset()
        {
            // Loads through the current GameContext's screen manager, so a game context must exist
            // when this runs.
            return GameContext.GetCurrent().GetScreenManager().LoadSettings(GetAssetPath());
        }

        public string GetTitle()
        {
            // With the default duration this yields, for example, "Golden Axe (30)".
            return this.DisplayName() + " (" + this.GetDuration().ToString() + ")";
        }

        protected abstract string GetAssetPath();

        public static bool ContainsAbility<T>()
        {
            // Uses an is-test, so subclasses and interfaces match too; an empty list gives false.
            foreach (Ability powerup in abilities)
            {
                if (powerup is T)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Defaults to 30 for any ability that does not override it, independent of a timer length
        /// passed elsewhere.
        /// </summary>
        public virtual int GetDuration()
        {
            return 30;
        }

        protected Ability() : base(Switch.On)
        {
        }

        protected virtual void Begin(UpdateContext game)
        {
            // Begin is reached from Update only in the Idle state, so this throws when a subclass
            // or caller calls it again while Started.
            if (GetState() == AbilityState.Started)
            {
                throw new Exception("Begin should only be called once!");
            }
            SetState(AbilityState.Started);
        }

        public virtual void Update(UpdateContext game)
        {
            // Begin runs on the Idle call only; Started does nothing here, and Finished triggers
            // Destroy on each Update that sees it.
            if (GetState() == AbilityState.Idle)
            {
                Begin(game);
            }
            else if (GetState() == AbilityState.Finished)
            {
                Destroy(false);
            }
        }
    }
}
