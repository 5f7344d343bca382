/*
 * Gives the wagon name for an item kind as an extension method, so callers can write
 * kind.GetWagonName(). Each listed kind gets a fixed name made of its kind name plus "Wagon",
 * except Crafting, which gives "TrackWagon".
 */
namespace Protocols {

    /// <summary>
    /// Maps each wagon item kind to the name its wagon is known by, such as Crafting to "TrackWagon".
    /// </summary>
    public static class WagonNames {
        public static string GetWagonName(this global::Protocols.ItemKind kind) {
            // Fifteen kinds have a case, and each case returns its name directly, so no case falls
            // through to another.
            switch (kind) {
                case global::Protocols.ItemKind.Crafting:
                    return "TrackWagon";
                case global::Protocols.ItemKind.Dynamite:
                    return "DynamiteWagon";
                case global::Protocols.ItemKind.Tank:
                    return "TankWagon";
                case global::Protocols.ItemKind.Ghost:
                    return "GhostWagon";
                case global::Protocols.ItemKind.Supercharger:
                    return "SuperchargerWagon";
                case global::Protocols.ItemKind.Compass:
                    return "CompassWagon";
                case global::Protocols.ItemKind.Light:
                    return "LightWagon";
                case global::Protocols.ItemKind.Box:
                    return "BoxWagon";
                case global::Protocols.ItemKind.Milk:
                    return "MilkWagon";
                case global::Protocols.ItemKind.Transformer:
                    return "TransformerWagon";
                case global::Protocols.ItemKind.Brake:
                    return "BrakeWagon";
                case global::Protocols.ItemKind.Collector:
                    return "CollectorWagon";
                case global::Protocols.ItemKind.Mine:
                    return "MineWagon";
                case global::Protocols.ItemKind.SlotMachine:
                    return "SlotMachineWagon";
                case global::Protocols.ItemKind.Buff:
                    return "BuffWagon";
            }
            // Any kind without a case gets null rather than an exception, so callers must handle a
            // missing name.
            return null;
        }

    }

}
