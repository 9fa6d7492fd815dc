/*
 * The connection to the relay: logs in with the user's relay account, then reads the relay's lines
 * (MSG <fromPid> <text>, SRV <text>) on a thread of its own into a locked queue, and sends
 * SEND <fromPid> <text>.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace TELTATRA
{
public class PVPServer
{
    public string server;
    public int port;
    public PVPUser user;
    public bool enabled;

    TcpClient client;
    StreamWriter writer;
    /// <summary>
    /// Written by the reader thread and read on the main thread, hence volatile.
    /// </summary>
    volatile bool connected;
    Queue<PVPMessage> messages = new Queue<PVPMessage>();
    /// <summary>
    /// Counts from construction until the first line is queued.
    /// </summary>
    DateTime lastMessageTime = DateTime.Now;

    public void connect()
    {
        client = new TcpClient();
        try
        {
            client.Connect(server, port);
            NetworkStream stream = client.GetStream();
            StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
            writer = new StreamWriter(stream, new UTF8Encoding(false));
            // Lines end in "\n" and AutoFlush sends each one at once, so sendMessage needs no
            // Flush.
            writer.NewLine = "\n";
            writer.AutoFlush = true;
            // Blocks until the relay answers, before the reader thread exists. Anything other than
            // OK, including a closed stream, throws into the catch below and leaves connected
            // false.
            writer.WriteLine("LOGIN " + user.user + " " + user.pass + " " + user.group);
            if (reader.ReadLine() != "OK")
            {
                throw new IOException("login refused");
            }
            connected = true;
            Debug.Log("PVP connected to " + server + ":" + port);
            // From here the reader thread alone uses reader, and the main thread uses only writer.
            Thread thread = new Thread(() => read(reader));
            thread.IsBackground = true;
            thread.Start();
        }
        catch (Exception e)
        {
            Debug.Log("PVP connect to " + server + ":" + port + " failed: " + e.Message);
            client.Close();
        }
    }

    void read(StreamReader reader)
    {
        try
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                PVPMessage msg = new PVPMessage();
                if (line.StartsWith("SRV "))
                {
                    msg.fromServer = true;
                    msg.msg = line.Substring(4);
                }
                else if (line.StartsWith("MSG "))
                {
                    // For example, "MSG 12 Shello" gives sp = 6, so fromPid is 12 and msg is
                    // "Shello".
                    int sp = line.IndexOf(' ', 4);
                    msg.fromPid = int.Parse(line.Substring(4, sp - 4));
                    msg.msg = line.Substring(sp + 1);
                }
                else
                {
                    // Other lines, such as a stray OK, are skipped.
                    continue;
                }
                // The same lock guards getNextMessage and getSecondsSinceLastMessage, which run on
                // the main thread.
                lock (messages)
                {
                    messages.Enqueue(msg);
                    lastMessageTime = DateTime.Now;
                }
            }
        }
        catch (Exception)
        {
        }
        // close sets connected to false first, so a deliberate close ends this thread without the
        // "lost" log.
        if (connected)
        {
            connected = false;
            Debug.Log("PVP connection lost");
        }
    }

    public bool isConnected()
    {
        return connected;
    }

    public void close()
    {
        // Cleared before Close so that the read thread, ending on the closed socket, logs nothing.
        connected = false;
        client.Close();
    }

    public PVPMessage getNextMessage()
    {
        lock (messages)
        {
            // Returns null when the queue is empty, which ends PVPGame.Update's loop.
            return messages.Count > 0 ? messages.Dequeue() : null;
        }
    }

    public void sendMessage(string text, int fromPid)
    {
        try
        {
            // Any write failure, including one before connect set up the writer, is logged and
            // marks the connection down. The text is not resent.
            writer.WriteLine("SEND " + fromPid + " " + text);
        }
        catch (Exception e)
        {
            Debug.Log("PVP send failed: " + e.Message);
            connected = false;
        }
    }

    public float getSecondsSinceLastMessage()
    {
        lock (messages)
        {
            // Measured under the lock because the reader thread updates lastMessageTime.
            return (float)(DateTime.Now - lastMessageTime).TotalSeconds;
        }
    }
}
}
