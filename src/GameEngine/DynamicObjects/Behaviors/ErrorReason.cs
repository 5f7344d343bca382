/*
 * Reasons an action could not be carried out, numbered implicitly from 0. The enum names no
 * underlying type, so it is int.
 */
namespace GameEngine.DynamicObjects.Behaviors;

public enum ErrorReason
{
    /// <summary>
    /// None is 0, the value a default ErrorReason holds.
    /// </summary>
    None,
    NoPickaxeAccess,
    NoAxeAccess,
    NoBucketAccess,
    NoWoodAccess,
    NoIronAccess,
    NoCommodityAccess,
    NoTrackAccess,
    NoShieldAccess,
    NoTrackOrCommodityAccess,
    CouldNotFollowPath,
    NoWagonAccess,
    NoWagonNeedsRessources,
    BoxWagonNeedsNoRessources,
    NoEngineAccess,
    NoRockAccess,
    NoTreeAccess,
    NoNPCFound,
    NoBridgePlacementSuggestions,
    PingRequiredButMissing,
    NoTrackLaydownAccess,
    LostCarriedItem,
    NoWaterAccess,
    NoBuildBridgeAccess,
    NoBoltAccess,
    TrackPlanNotPossible,
    TrackPlanBlockedByTree,
    TrackPlanBlockedByRock,
    TrackPlanBlockedByMissingBridge,
    WaitingForWagonNeedingWater,
    WaitingForTracksBeingCrafted,
    NoItemToPickupFromTrain,
    /// <summary>
    /// The last member, NoDynamiteAccess, is 32. Values follow position, so adding a member
    /// anywhere but the end shifts later values.
    /// </summary>
    NoDynamiteAccess,
}
