/*
 * Kinds of clan message: chat, replays, donation requests, system notices, rune and member
 * updates, rank changes, invites, scores and friendly battles.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum ClanMessageType
    {
        Chat,
        ShareReplay,
        DonationRequest,
        SystemNotification,
        RuneUpgraded,
        PlayerUpdated,
        ClanUpdated,
        LeaveClan,
        KickPlayer,
        PromotePlayer,
        DemotePlayer,
        InvitePlayer,
        UpdateClanScore,
        SpendRunePoints,
        FriendlyBattle
    }
}
