namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Index of a team-coloured variant (material, colour, emitter) of a capture point's visuals;
    /// the arrays with a neutral entry keep it last.
    /// </summary>
    public enum TeamPart
    {
        Team0 = 0,
        Team1 = 1,
        Neutral = 2
    }
}
