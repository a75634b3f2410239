/*
 * Extends the base player model with the friendship state read from the "friend" integer.
 */
using SimpleJson;

public class PlayerDetailModel : BasePlayerModel
{
    public enum FriendState
    {
        NotFriend = 0,
        IsFriend = 1,
        Applyed = 2
    }
    public FriendState friend_state;
    public PlayerDetailModel(JsonObject obj) : base(obj)
    {
        // Cast without a range check; any integer other than 0, 1 or 2 becomes an unnamed
        // FriendState.
        friend_state = (FriendState)GetInt("friend");
    }
}
