namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A child of a scroll view that is told when the view centres on it.
    /// </summary>
    public interface IInfiniteScrollChild
    {
        void OnScrollCentered();
    }
}
