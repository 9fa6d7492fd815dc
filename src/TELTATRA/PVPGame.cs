/*
 * The game being played: its players in seat order (you first), the host (order 0), the stake and
 * the deck. The host shuffles the deck and sends it (K<ids>), the others ask for it (R) each second
 * until they have it. Update sorts the relay's lines: server lines for later, emoji, boots (B<pid>)
 * and the moves (S, D, C) queued on the player who sent them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TELTATRA
{
public class PVPGame
{
    public PVPServer server;
    public int stake;
    public List<PVPUser> players = new List<PVPUser>();
    public PVPUser host;
    /// <summary>
    /// Stays null until the tutorial deck, the host's shuffle or the first K line fills it;
    /// canStart is true from then on.
    /// </summary>
    public List<int> deck;
    public bool shownFinding;
    public bool loadedLevel;
    public bool gotBooted;
    public string debugLog = "";

    /// <summary>
    /// Starts at 0, so a non-host sends its first R on the first Update without a deck, and then
    /// one every second.
    /// </summary>
    float requestDelay;

    public void addPlayer(PlayerData pd)
    {
        PVPUser user = new PVPUser();
        user.player = pd;
        user.user = pd.user;
        // Only players with a relay account count as connected, so bootUser does nothing for the
        // others.
        user.Connected = pd.user != null;
        players.Add(user);
        // The player with order 0 becomes the host. isHost, and so Update, need such a player to
        // be added first.
        if (pd.order == 0)
        {
            host = user;
        }
    }

    public bool isTutorial()
    {
        // A stake of 0 means the tutorial, which takes a fixed deck and never sends K or R.
        return stake == 0;
    }

    public bool isHost()
    {
        return host.player.isYou;
    }

    public bool canStart()
    {
        return deck != null;
    }

    public void debug(string text)
    {
        debugLog += text + "\n";
    }

    public void bootUser(PVPUser user)
    {
        // Once a user is marked disconnected, further boots of it send nothing, so each user's B
        // goes out at most once from here.
        if (!user.Connected)
        {
            return;
        }
        Debug.Log("Booting " + user.player.name + " (" + user.player.pid + ")");
        user.Connected = false;
        server.sendMessage("B" + user.player.pid, Game.game.gameData.pid);
    }

    void sendDeck()
    {
        // The card ids are joined with commas, e.g. [3,17,42] gives "K3,17,42", which the K branch
        // below splits back into the same list.
        server.sendMessage("K" + string.Join(",", deck), Game.game.gameData.pid);
    }

    PVPUser getUser(int pid)
    {
        return players.Find(u => u.player.pid == pid);
    }

    public void Update()
    {
        // The tutorial check comes first, so even a host uses the tutorial deck when the stake is
        // 0.
        if (deck == null)
        {
            if (isTutorial())
            {
                deck = Card.getTutorialDeck();
            }
            else if (isHost())
            {
                deck = Card.getShuffledDeck();
                sendDeck();
            }
            else
            {
                requestDelay -= Time.deltaTime;
                if (requestDelay <= 0)
                {
                    requestDelay = 1;
                    server.sendMessage("R", Game.game.gameData.pid);
                }
            }
        }

        PVPMessage msg;
        // Drains every queued relay line each frame, not just one.
        while ((msg = server.getNextMessage()) != null)
        {
            if (msg.fromServer)
            {
                Game.game.processMessageForLater(msg);
                continue;
            }
            // The first character picks the kind of message and the rest is its payload.
            char c = msg.msg[0];
            string d = msg.msg.Substring(1);
            if (c == 'K')
            {
                // Only the first K is used. The host may send several while answering repeated R
                // requests, and the later ones are ignored.
                if (deck == null)
                {
                    deck = new List<int>();
                    foreach (string id in d.Split(','))
                    {
                        deck.Add(int.Parse(id));
                    }
                }
            }
            else if (c == 'R')
            {
                // Only the host answers R. Other players ignore it.
                if (isHost())
                {
                    sendDeck();
                }
            }
            else if (c == 'E')
            {
                // The emoji stays stored until PVPUser.getEmoji reads it and clears it.
                getUser(msg.fromPid).setEmoji(int.Parse(d));
            }
            else if (c == 'B')
            {
                PVPUser user = getUser(int.Parse(d));
                user.Connected = false;
                if (user.player.isYou)
                {
                    // gotBooted is set when the booted pid is your own.
                    gotBooted = true;
                }
                Debug.Log(user.player.name + " (" + user.player.pid + ") got booted");
            }
            else if (c == 'S' || c == 'D' || c == 'C')
            {
                // Moves wait on their sender's queue until they are played. Lines with any other
                // leading letter are dropped.
                getUser(msg.fromPid).addMessage(msg);
            }
        }
    }
}
}
