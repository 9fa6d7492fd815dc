/*
 * One line from the relay: a player's move or message (with the sender's pid) or a line from the
 * server; a server invite (X:I<name>,<gid>,<stake>) gives its name, table id and stake.
 */
namespace TELTATRA
{
public class PVPMessage
{
    public string msg;
    public bool fromServer;
    public int fromPid;

    public string inviteName;
    public int inviteGiD;
    public int inviteStake;

    public bool isInvite()
    {
        if (!msg.StartsWith("X:I"))
        {
            return false;
        }
        string[] tokens = msg.Substring(3).Split(',');
        int n = tokens.Length;
        inviteName = string.Join(",", tokens, 0, n - 2);
        inviteGiD = int.Parse(tokens[n - 2]);
        inviteStake = int.Parse(tokens[n - 1]);
        return true;
    }
}
}
