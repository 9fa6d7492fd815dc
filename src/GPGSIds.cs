/// <summary>
/// Holds one constant leaderboard id string that other code can share.
/// </summary>
public static class GPGSIds
{    
    public const string leaderboard_leaders = "LEADERBOARD_ID_PLACEHOLDER";    
}
