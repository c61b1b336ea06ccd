/*
 * Plain holders for a friend list reply: a data list of users, each with a name string and an id
 * string.
 */
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class FBFriendListResponse
    {
        public List<FBUser> data;
    }

    public class FBUser
    {
        public string name;
        public string id;
    }
}
