/*
 * Item kinds stored in one byte, numbered by position from None at 0.
 */
using ms = global::System;

namespace Protocols
{
    public enum ItemKind : byte
    {
        None,
        Wood,
        Iron,
        Track,
        Pickaxe,
        Axe,
        Bucket,
        Bolt,
        Dynamite,
        Water,
        Shield,
        Commodity,
        Bridge,
        Rock,
        Tree,
        Npc,
        Engine,
        Wagon,
        Crate,
        Sign,
        /// <summary>
        /// Other is 20, so Locomotive, the next member, is 21 and DynamiteWagonFast is 40.
        /// </summary>
        Other,
        // Wagon kinds (Protocols/WagonNames.cs names their wagons).
        Locomotive,
        Tank,
        Ghost,
        Supercharger,
        Compass,
        Light,
        Box,
        Milk,
        Transformer,
        Brake,
        Collector,
        Mine,
        SlotMachine,
        Buff,
        Cannon,
        Seed,
        Domesticator,
        Portal,
        Crafting,
        /// <summary>
        /// Values follow position, so a member added anywhere but the end shifts every later kind.
        /// </summary>
        DynamiteWagonFast,
    }
}
