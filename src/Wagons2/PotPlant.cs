/*
 * Pot plant attachable with the PotPlant_1 model and a 1.5 by 1.5 shape.
 */
using Gameplay;

namespace Wagons2
{
    public class PotPlant : AttachableItem
    {
        public PotPlant() : base("PotPlant_1", 0f, 0.5f, 0.5f, new Profiles.Shape(1.5f, 1.5f, 0f, 0f))
        {
        }
    }
}
