/*
 * Kinds of inbox entry, from login rewards to clan requests and kicks.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum InboxEntryType
    {
        CustomerServiceMessage,
        DailyLoginBonus,
        PrestigeAward,
        ClanInvite,
        JoinClanRequest,
        ClanMessage,
        ClanMessageDirect,
        KickNotification
    }
}
