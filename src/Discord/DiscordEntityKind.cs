/*
 * Forty-four result names with implicit values counting up from Ok at 0 to TransactionAborted at
 * 43.
 */
using ms = global::System;

namespace Discord
{
    public enum DiscordEntityKind : int
    {
        /// <summary>
        /// Values come from position alone, so inserting or reordering a member shifts every later
        /// value.
        /// </summary>
        Ok,
        ServiceUnavailable,
        InvalidVersion,
        LockFailed,
        InternalError,
        InvalidPayload,
        InvalidCommand,
        InvalidPermissions,
        NotFetched,
        NotFound,
        Conflict,
        InvalidSecret,
        InvalidJoinSecret,
        NoEligibleActivity,
        InvalidInvite,
        NotAuthenticated,
        InvalidAccessToken,
        ApplicationMismatch,
        InvalidDataUrl,
        /// <summary>
        /// For example, InvalidBase64 is 19 because it is the twentieth member.
        /// </summary>
        InvalidBase64,
        NotFiltered,
        LobbyFull,
        InvalidLobbySecret,
        InvalidFilename,
        InvalidFileSize,
        InvalidEntitlement,
        NotInstalled,
        NotRunning,
        InsufficientBuffer,
        PurchaseCanceled,
        InvalidGuild,
        InvalidEvent,
        InvalidChannel,
        InvalidOrigin,
        /// <summary>
        /// RateLimited is 34, and OAuth2Error after it is 35.
        /// </summary>
        RateLimited,
        OAuth2Error,
        SelectChannelTimeout,
        GetGuildTimeout,
        SelectVoiceForceRequired,
        CaptureShortcutAlreadyListening,
        UnauthorizedForAchievement,
        InvalidGiftCode,
        PurchaseError,
        TransactionAborted,
    }
}
