/*
 * Seven kinds numbered 1 to 7. None of them is 0, so a default value matches no named member.
 */
using System;
using ms = global::System;

namespace Discord
{
    public enum DiscordEntitlementKind : Int32
    {
        Purchase = 1,
        PremiumSubscription = 2,
        DeveloperGift = 3,
        TestModePurchase = 4,
        FreePurchase = 5,
        UserGift = 6,
        PremiumPurchase = 7,
    }
}
