namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Values of the commando animator's AnimMode blend parameter.
    /// </summary>
    public enum CommandoAnimMode
    {
        SMG = 0,
        Explosive = 1
    }
}
