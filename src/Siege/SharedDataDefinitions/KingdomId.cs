namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Battlefields; the value picks the kingdom scene (5 plus the value) and the loc key "<name>_Name".
    /// </summary>
    public enum KingdomId
    {
        Poland,
        Algeria,
        Ukraine,
        France,
        Egypt,
        Stalingrad,
        Germany,
        Normandy,
        Berlin,
        None,
        MAX
    }
}
