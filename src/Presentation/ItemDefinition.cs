/*
 * Holds the settings of one item type. The fields are filled by typed SetValue overloads that each
 * match a fixed set of string keys. Every overload returns true when it recognised the key and
 * stored the value, and false otherwise; the Color, List and Resolved overloads accept no key at
 * all. Key matching is exact and case-sensitive, and an unknown key leaves the object unchanged.
 * Crate reads these fields for its physics, collider, lifetime and removal rules, and ModelSpawner
 * reads Model and Scale for particle effects.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Support;

namespace Presentation
{
    public class ItemDefinition : Resolved
    {
        /// <summary>
        /// Crate restarts its countdown with this value on its first update.
        /// </summary>
        public short TimeAlive;

        /// <summary>
        /// A value of 0 means no blast on expiry. Any value above 0 makes Crate spawn a
        /// DynamiteBlast with this radius.
        /// </summary>
        public byte ExplosionRadiusOnTimeover;

        public float Mass;

        public float Restitution;

        public float Friction;

        public bool Ball;

        /// <summary>
        /// In Crate, this makes the item not movable and destroys it whenever it is inside the zoom
        /// area.
        /// </summary>
        public bool DestroyOnBlueprint;

        /// <summary>
        /// In Crate, this makes the item not solid and destroys it whenever it is outside the zoom
        /// area.
        /// </summary>
        public bool DestroyOnNonBlueprint;

        public bool CollideWithScreenBorders;

        /// <summary>
        /// Crate checks this only when ExplosionRadiusOnTimeover is 0.
        /// </summary>
        public bool DeleteWithParticleExplosion;

        public string Model;

        /// <summary>
        /// For a ball, X is the circle radius. Otherwise X and Z give the rectangle's sides. Y is
        /// not read by Crate.
        /// </summary>
        public Microsoft.Xna.Framework.Vector3 BoundingBox;

        /// <summary>
        /// Crate passes this to SetPosition, and ModelSpawner uses it as the emitter scale.
        /// </summary>
        public Microsoft.Xna.Framework.Vector3 Scale;

        public ItemDefinition()
        {
        }

        public override bool SetValue(string key, int value)
        {
            switch (key)
            {
                case "timeAlive":
                    // In the default unchecked context the cast keeps the low 16 bits, so 40000 is
                    // stored as -25536.
                    TimeAlive = (short)value;
                    return true;
                case "explosionRadiusOnTimeover":
                    // The same truncation applies here: 300 is stored as 44.
                    ExplosionRadiusOnTimeover = (byte)value;
                    return true;
                default:
                    return false;
            }
        }

        public override bool SetValue(string key, bool value)
        {
            switch (key)
            {
                case "ball":
                    Ball = value;
                    return true;
                case "destroyOnBlueprint":
                    DestroyOnBlueprint = value;
                    return true;
                case "destroyOnNonBlueprint":
                    DestroyOnNonBlueprint = value;
                    return true;
                case "collideWithScreenBorders":
                    CollideWithScreenBorders = value;
                    return true;
                case "deleteWithParticleExplosion":
                    DeleteWithParticleExplosion = value;
                    return true;
                default:
                    return false;
            }
        }

        public override bool SetValue(string key, float value)
        {
            switch (key)
            {
                case "mass":
                    Mass = value;
                    return true;
                case "restitution":
                    Restitution = value;
                    return true;
                case "friction":
                    Friction = value;
                    return true;
                default:
                    return false;
            }
        }

        public override bool SetValue(string key, Microsoft.Xna.Framework.Vector3 value)
        {
            switch (key)
            {
                case "boundingBox":
                    BoundingBox = value;
                    return true;
                case "scale":
                    Scale = value;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// No colour keys exist, so every call reports the key as unhandled.
        /// </summary>
        public override bool SetValue(string key, Microsoft.Xna.Framework.Color value)
        {
            return false;
        }

        public override bool SetValue(string key, string value)
        {
            // "model" is the only string key.
            if (key == "model")
            {
                Model = value;
                return true;
            }
            return false;
        }

        public override bool SetValue(string key, List<string> value)
        {
            return false;
        }

        public override bool SetValue(string key, Resolved value)
        {
            return false;
        }
    }
}
