using ms = global::System;

namespace Protocols
{
    /// <summary>
    /// Stored in one byte, so at most 256 kinds fit; None is zero and is the default for an empty
    /// slot.
    /// </summary>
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
        Cannon,
        Seed,
        Domesticator,
        Portal,
        Crafting,
        DynamiteWagonFast,
        // Other names the station's shop (Screens/StandScreen.cs) and the time-attack table
        // (Components/TimeAttackLevel.cs) give wagon kinds: the bucket wagon (BuffWagon), the
        // miner, the tank that shows the engine's heat and the supporter pack's slot machine.
        Buff = Bucket,
        Magnet = Mine,
        Heater = Tank,
        Supporter = SlotMachine,
    }
}
