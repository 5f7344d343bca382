/*
 * Records one vote-kick pair (a voter id and a target id) and acts on it during an update. It adds
 * the pair once to the input's blocked-name list and counts the votes aimed at the local player.
 * When enough votes agree, it shuts the active host down. Otherwise it finds both players among
 * the input's units, shows a vote-kick popup and then destroys itself.
 */
namespace Entities
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Runtime.CompilerServices;

    using Callbacks;
    using Statistics;
    using Scripting;
    using Layout;
    using Profiles;
    using Effects;
    using Gameplay;

    public class PlayerPair : Context, IScalable, IUpdatable
    {
        private TrackedValue<string> voterId = LqFactory.Create<string>(Priority.Low);

        private TrackedValue<string> targetId = LqFactory.Create<string>(Priority.Low);

        /// <summary>
        /// Pushes voter id, then target id, then Slot, so changing this order changes the buffer
        /// layout.
        /// </summary>
        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(voterId, targetId, Slot);
        }

        [SpecialName]
        public int Scale()
        {
            return 0;
        }

        public PlayerPair() : base(Switch.On)
        {
        }

        /// <summary>
        /// Sets both ids with this instance as owner, while the parameterless constructor leaves
        /// them at their created defaults.
        /// </summary>
        public PlayerPair(string voter, string target) : base(Switch.On)
        {
            voterId.Set(voter, this);
            targetId.Set(target, this);
        }

        public void Resize(UpdateContext q)
        {
            // Replayed instances skip every effect, including destruction.
            if (IsReplayed)
            {
                return;
            }
            Pair<string, string> pair = PairFactory.Create<string, string>((string)voterId, (string)targetId);
            bool handled = false;
            bool added = false;
            // The Contains check makes a repeated pair a no-op: added stays false, so nothing is
            // counted and no popup is shown.
            if (q.Input.BlockedNames.IsAssigned && !q.Input.Removed && !q.Input.BlockedNames.Get(q.Input).Contains(pair))
            {
                NameMatcher matcher = new NameMatcher();
                added = true;
                q.Input.BlockedNames.Get(q.Input).Add(pair);
                q.Input.BlockedNames.ClearFor(this);
                ClientIdentity identity = GameApp.GetActiveScreen().Find(GameApp.GetActiveScreen().GetLocalPlayerIndex());
                if (identity == null)
                {
                    // Without a local identity there is no target to count votes against, so the
                    // method returns before the popup and destroy steps.
                    return;
                }
                matcher.targetName = identity.RawId;
                // Slot defaults to -1 when unset, so host attempts are compared against -1 in that
                // case.
                bool isOwnerVote = GameApp.GetActiveHost().GetAttempts() == Slot.GetOrDefault2(-1, this);
                int playerCount = GameApp.GetActiveHost().GetServerInfo().PlayerCount;
                // Counts every stored pair whose second id equals the local player's raw id, which
                // is the number of votes against the local player.
                int votes = Enumerable.Count<Pair<string, string>>(q.Input.BlockedNames.Get(q.Input), new Func<Pair<string, string>, bool>(matcher.MatchesTarget));
                if (votes >= 1)
                {
                    // For example, 4 players need 2 votes, 6 players need 5 (playerCount - 1), and
                    // an owner vote alone is enough.
                    if ((playerCount == 4 && votes >= 2) || votes >= playerCount - 1 || isOwnerVote)
                    {
                        Worker worker = Enumerable.FirstOrDefault<Worker>(q.Input.GetUnits());
                        // The shutdown flag is true only when the first unit's leaderboard name
                        // equals this fixed marker string.
                        bool blocked = worker != null && worker.leaderboardNameProperty.GetOrDefault2(null, worker) == "STEAM!!!!!!BLOCKED!!!!!";
                        GameApp.GetActiveHost().Shutdown(blocked);
                        handled = true;
                    }
                }
            }
            // The popup is only for a newly added vote that did not end in a shutdown.
            if (added && q.Input.GetUnits() != null && !handled)
            {
                Worker voter = null;
                Worker target = null;
                for (int i = 0; i < q.Input.GetUnits().Count; i++)
                {
                    Worker worker = q.Input.GetUnits()[i];
                    // Each unit's slot, defaulting to -1, is resolved to an identity, and units
                    // matching neither id are ignored.
                    ClientIdentity identity = GameApp.GetActiveScreen().Find(worker.Slots.GetOrDefault2(-1, worker));
                    if (identity != null)
                    {
                        if (identity.RawId == (string)voterId)
                        {
                            voter = worker;
                        }
                        else if (identity.RawId == (string)targetId)
                        {
                            target = worker;
                        }
                    }
                }
                if (voter != null && target != null)
                {
                    // Both display names fall back to "User" when unset.
                    NotificationPopup.ShowVoteKick(voter.displayNameProperty.GetOrDefault2("User", voter), target.displayNameProperty.GetOrDefault2("User", target), target.GetWorkerId());
                }
            }
            this.Destroy(false);
        }

        private sealed class NameMatcher
        {
            public string targetName;

            /// <summary>
            /// Serves as the counting predicate and compares only the pair's target half.
            /// </summary>
            internal bool MatchesTarget(Pair<string, string> q)
            {
                return q.Second == targetName;
            }
        }
    }
}
