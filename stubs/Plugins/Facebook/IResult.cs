// Stand-in for the Facebook SDK (Facebook.Unity): signs in as one local account with no friends; app events and purchases are sent nowhere.
namespace Facebook.Unity
{
    public interface IResult
    {
        string Error { get; }

        string RawResult { get; }

        bool Cancelled { get; }
    }
}
