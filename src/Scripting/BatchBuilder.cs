/*
 * Collects sessions in insertion order and adds them either to a new GameSession or to an existing
 * one. The builder keeps its list after each call, so it can produce several batches with the same
 * sessions.
 */
using System.Collections.Generic;

namespace Scripting
{
    public class BatchBuilder
    {
        private readonly List<ISession> sessions = new List<ISession>();

        public BatchBuilder()
        {
        }

        public BatchBuilder Add(ISession session)
        {
            // Returns the builder so calls can be chained. Duplicates are not filtered.
            sessions.Add(session);
            return this;
        }

        public GameSession ToBatch()
        {
            GameSession result = new GameSession();
            foreach (ISession session in sessions)
            {
                result.Add(session);
            }
            return result;
        }

        /// <summary>
        /// Appends to the target without clearing what it already holds.
        /// </summary>
        public void CopyTo(GameSession target)
        {
            foreach (ISession session in sessions)
            {
                target.Add(session);
            }
        }
    }
}
