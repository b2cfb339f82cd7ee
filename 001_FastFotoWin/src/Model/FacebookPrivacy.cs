/*
 * Holds four privacy setting values as string constants, so callers refer to them by name.
 */
namespace FastFotoWin.Model
{
    public class FacebookPrivacy
    {
        public const string everyone = "EVERYONE";
        public const string allFriends = "ALL_FRIENDS";
        public const string friendsOfFriends = "FRIENDS_OF_FRIENDS";
        public const string self = "SELF";
    }
}
