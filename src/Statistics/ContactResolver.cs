/*
 * Rebuilds the contact list for settled dynamic physics bodies each time Reset is called. For each
 * body it queries the spatial selector with the body's bounds and adds a pooled contact for every
 * overlapping body that collides with it in both directions. It then tests the four map tiles
 * around the body's rounded position, using a single reused probe body. Contacts are stored both
 * in this resolver's list and in each entity's own Contacts, and Reset clears both sides before
 * detecting again.
 */
using App.Contracts;
using Callbacks;
using Components;
using Contracts;
using Entities;
using Game.Terrain;
using Layout;
using Profiles;
using Protocols;
using Scripting;
using System;
using System.Collections.Generic;
using System.Linq;
using GameSession = Scripting.GameSession;

namespace Statistics
{
    public class ContactResolver
    {
        private ISelector selector;
        private GameSession session;
        private ItemTracker tracker;
        private EntityFilter<TrackMap> maps;
        /// <summary>
        /// One probe is moved onto each tile under test, so every tile contact refers to this same
        /// body.
        /// </summary>
        private PhysicsBody probe;
        private ParticlePool pool;
        private ContactFilter filter;

        private List<ParticleSlot> contacts;

        public List<ParticleSlot> GetContacts()
        {
            return contacts;
        }

        private void SetContacts(List<ParticleSlot> value)
        {
            contacts = value;
        }

        public ContactResolver(GameSession space)
        {
            probe = new PhysicsBody(false, 0, 0.2f, 1, new Shape(1, 1, 0, 0), Priority.Medium, Switch.Off);
            SetContacts(new List<ParticleSlot>());
            pool = new ParticlePool(100);
            session = space;
            selector = space.GetSelector();
            maps = new EntityFilter<TrackMap>(space.GetEntityManager(), false, false);
            // Tracks physics bodies that are not kinematic; these are the candidates
            // DetectContacts iterates.
            tracker = new ItemTracker(space.GetEntityManager(), new AndFilter(new TypeFilter<PhysicsBody>(), new NotFilter(new TypeFilter<IKinematic>())));
        }

        public void Reset()
        {
            // Clears the entity-side lists first, since their entries point at pooled contacts
            // that Release makes reusable.
            foreach (ParticleSlot contact in GetContacts())
            {
                contact.Primary.Contacts.Clear();
                contact.Secondary.Contacts.Clear();
            }
            GetContacts().Clear();
            pool.Release();
            DetectContacts();
        }

        private void DetectContacts()
        {
            if (filter == null)
            {
                filter = new ContactFilter(this);
            }
            foreach (PhysicsBody block in tracker.Items)
            {
                // Only settled, non-static bodies without a parent start queries; other bodies can
                // still be found as the second party.
                if (block.Settled && !block.IsStatic && block.Parent == null)
                {
                    AreaQuery rect = block.DefaultStatus.GetBounds(block);
                    filter.current = block;
                    selector.Filter(filter.predicate, ref rect);
                    // Tile checks run only if a track map exists and has parts.
                    if (this.maps.Items.Count > 0 && this.maps.Items.First<TrackMap>().GetMapParts().GetCount() != 0)
                    {
                        // Math.Round defaults to banker's rounding, so 2.5 becomes 2. A body at
                        // (3.4, 7.6) checks cells (3,8), (2,8), (3,7) and (2,7).
                        int first2 = (int)Math.Round((double)block.WorldPosition.X);
                        int second = first2 - 1;
                        int first3 = (int)Math.Round((double)block.WorldPosition.Y);
                        int second2 = first3 - 1;
                        this.CheckCell(block, first2, first3);
                        this.CheckCell(block, second, first3);
                        this.CheckCell(block, first2, second2);
                        this.CheckCell(block, second, second2);
                    }
                }
            }
        }

        private void CheckCell(PhysicsBody block, int i, int j)
        {
            TrackMap nV = Enumerable.First<TrackMap>(maps.Items);
            // Tiles the body can stand on produce no contact.
            if (nV.CanStandOn(i, j, block))
            {
                return;
            }
            probe.Position2 = nV.GetTileWorldPos(i, j);
            if (!ExtentsOverlap(probe, block))
            {
                return;
            }
            // The negated active flag goes in as isRotating, and that skips the immovable-object
            // visibility test in AddContact.
            AddContact(block, probe, !nV.GetTileAtCell(i, j).GetActive());
        }

        private bool ExtentsOverlap(IEntity block, IEntity staticBlock)
        {
            // A non-solid second entity never counts as overlapping.
            if (!staticBlock.IsSolid)
            {
                return false;
            }
            float num = block.Collider().GetMinExtent(block.WorldPosition);
            float num2 = staticBlock.Collider().GetMinExtent(staticBlock.WorldPosition);
            float num3 = block.Collider().GetMaxExtent(block.WorldPosition);
            float num4 = staticBlock.Collider().GetMaxExtent(staticBlock.WorldPosition);
            // Compares the scalar min and max extents as two intervals: they overlap if the static
            // start lies inside the block's interval, or else if the block's start lies inside the
            // static one. Example: [4,5] against [1,3] fails both tests, while [2,4] against [1,3]
            // passes the second.
            if (num > num2 || num3 < num2)
            {
                return num2 <= num && num4 >= num;
            }
            return true;
        }

        private void AddContact(IEntity block, IEntity staticBlock, bool isRotating = false)
        {
            // Unless isRotating is set, the contact is dropped when either entity is an immovable
            // SceneObject inside the view manager's zoom area.
            if (!isRotating && ((block is SceneObject && !(block as SceneObject).IsMovable && GameContext.GetCurrent().GetViewManager().IsInZoomArea(block.WorldPosition)) || (staticBlock is SceneObject && !(staticBlock as SceneObject).IsMovable && GameContext.GetCurrent().GetViewManager().IsInZoomArea(staticBlock.WorldPosition))))
            {
                return;
            }
            ParticleSlot contact = block.Collider().Collide(block, staticBlock, pool);
            if (contact != null)
            {
                // Contacts with a NaN or infinite offset or weight are discarded before being
                // recorded anywhere.
                if (float.IsNaN(contact.Offset.X) || float.IsInfinity(contact.Offset.X) || float.IsNaN(contact.Offset.Y) || float.IsInfinity(contact.Offset.Y) || float.IsNaN(contact.Weight) || float.IsInfinity(contact.Weight))
                {
                    return;
                }
                // The same contact object goes into three lists; Reset later clears the
                // entity-side lists through the contact's Primary and Secondary.
                GetContacts().Add(contact);
                block.Contacts.Add(contact);
                staticBlock.Contacts.Add(contact);
            }
        }

        /// <summary>
        /// Holds the body being queried so the selector callback can reach it; it is created once
        /// and reused, so the delegate is allocated only on the first detection.
        /// </summary>
        private class ContactFilter
        {
            public PhysicsBody current;

            public ContactResolver owner;

            public Func<IEntity, bool> predicate;

            public ContactFilter(ContactResolver owner)
            {
                this.owner = owner;
                predicate = this.Accept;
            }

            private bool Accept(IEntity block)
            {
                // Skips the body itself and requires collision to be accepted in both directions;
                // it returns true whether or not a contact was added.
                if ((object)current != block && owner.ExtentsOverlap(current, block) && current.Collides(block) && block.Collides(current))
                {
                    owner.AddContact(current, block);
                }
                return true;
            }
        }
    }
}
