/*
 * A player at the table as the relay sees it: the relay account, the player's data, whether it is
 * a connected real player, the moves it sent that wait to be played, and the emoji it last sent.
 */
using System.Collections.Generic;

namespace TELTATRA
{
public class PVPUser
{
    public string user;
    public string pass;
    public int group;
    public PlayerData player;
    public bool Connected;

    Queue<PVPMessage> messages = new Queue<PVPMessage>();
    int emoji = -1;

    public void addMessage(PVPMessage msg)
    {
        messages.Enqueue(msg);
    }

    public PVPMessage getNextMessage()
    {
        return messages.Count > 0 ? messages.Dequeue() : null;
    }

    public void setEmoji(int i)
    {
        emoji = i;
    }

    public int getEmoji()
    {
        int e = emoji;
        emoji = -1;
        return e;
    }
}
}
