/*
 * Six tutorial values; None, the first, is the default when unset.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum Tutorial
    {
        None,
        TutorialFirstMatch,
        TutorialFirstMetagame,
        TutorialSecondMatch,
        TutorialSecondMetagame,
        TutorialUnknown
    }
}
