// Game code missing from the first commit: players as the social network shows them.
public class ZSocial
{
    public class UserInfo
    {
        public string name;
        public string picture;
    }

    public class FriendInfo : UserInfo
    {
    }
}
