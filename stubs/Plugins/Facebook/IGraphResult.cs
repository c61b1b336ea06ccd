// Stand-in for the Facebook SDK (Facebook.Unity): signs in as one local account with no friends; app events and purchases are sent nowhere.
using UnityEngine;

namespace Facebook.Unity
{
    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }
}
