using System;
using System.Collections.Generic;
using UnityEngine;

using TELTATRA;
#if UNITY_ANDROID
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine.SocialPlatforms;
#endif

#if UNITY_ANDROID
public class GPGConnector {
	public GPGConnector ()
    {
           
    }
    /// <summary>
    /// Starts the Google Play Games platform. Must be called on startup for use of any GPG methods.
    /// </summary>
    public static void Start() {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .Build();

        PlayGamesPlatform.InitializeInstance(config);

        PlayGamesPlatform.DebugLogEnabled = true;

        // Activate the Google Play Games platform
        PlayGamesPlatform.Activate();
    }

    
}
#endif


namespace TELTATRA {
	public class FriendsData {
		public List<PlayerData> friends = new List<PlayerData>();
		public List<PlayerData> requests = new List<PlayerData>();
		public DateTime updated;
		public DateTime onlineUpdated;

		public FriendsData() {
			onlineUpdated = updated = DateTime.Now;
		}

		public List<PlayerData> getUnseenFriends() {
			List<PlayerData> l = new List<PlayerData>();
			foreach (PlayerData p in friends) {
				if (p.isNew) {
					l.Add(p);
				}
			}
			return l;
		}
		
		public List<PlayerData> getOnlineFriends() {
			List<PlayerData> l = new List<PlayerData>();
			foreach (PlayerData p in friends) {
				if (p.online) {
					l.Add(p);
				}
			}
			return l;
		}

		public bool isFriend(PlayerData player) {
			foreach (PlayerData p in friends) {
				if (p.pid == player.pid) {
					return true;
				}
			}
			return false;
		}

		public void friendChangedOnlineState(int pid, bool isOnline) {
			foreach (PlayerData p in friends) {
				if (p.pid == pid) {
					if (p.online != isOnline) {
						p.online = isOnline;
						onlineUpdated = DateTime.Now;
					}
					break;
				}
			}
		}
	}
}
