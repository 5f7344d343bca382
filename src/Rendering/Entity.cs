/*
 * Keeps a named object together with a set of grid positions. AddPosition and RemovePosition edit
 * one HashSet, which Positions hands out directly, so callers see and can alter that same set.
 * Changed is raised only through OnChanged, and Update does nothing.
 */
namespace Rendering
{
    using System;
    using System.Collections.Generic;
    using Components;
    using Discord;

    public class Entity
    {
        private string name;

        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        private HashSet<GridPoint2> IteratedLocations
        {
            get
            {
                return this.iteratedLocations;
            }

            set
            {
                this.iteratedLocations = value;
            }
        }

        /// <summary>
        /// Returns the live set, not a copy.
        /// </summary>
        public HashSet<GridPoint2> Positions
        {
            get
            {
                return this.IteratedLocations;
            }
        }

        public event EventHandler<CellEventArgs> Changed;

        public event EventHandler<CellEventArgs> Refreshed;
        
        public override string ToString()
        {
            // Null until Name is set.
            return this.Name;
        }

        public void Update(Microsoft.Xna.Framework.GameTime time)
        {
        }

        /// <summary>
        /// Raises the Changed event for this entity.
        /// </summary>
        protected void OnChanged(CellEventArgs e)
        {
            // With no subscribers, nothing is raised.
            this.Changed?.Invoke(this, e);
        }

        /// <summary>
        /// Adds the given location to the entity's positions.
        /// </summary>
        /// <param name="loc"></param>
        public void AddPosition(GridPoint2 loc)
        {
            // Adding a location already present leaves the set unchanged.
            this.IteratedLocations.Add(loc);
        }
        
        /// <summary>
        /// Removes the given location from the entity's positions.
        /// </summary>
        /// <param name="loc"></param>
        public void RemovePosition(GridPoint2 loc)
        {
            // Removing an absent location does nothing.
            this.IteratedLocations.Remove(loc);
        }

        /// <summary>
        /// Created with the entity, so the position methods work without any setup.
        /// </summary>
        private HashSet<GridPoint2> iteratedLocations = new HashSet<GridPoint2>();

        public class CellEventArgs
        {
            public SceneObject Content;
        }
    }
}
