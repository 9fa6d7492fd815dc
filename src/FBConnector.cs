/*
 * Wraps the Facebook SDK for the game. Awake initialises it or signals app activation, and
 * signInToFB asks for profile and friends read permissions. The login callback stores the user's
 * id in the game data and requests the profile and friend list from the Graph API. Each page of
 * friends is reduced to ids and posted to the game server in one message. If a next page is listed
 * it is requested, and this repeats through gotFBFriends2 until no page remains. Callback
 * delegates are cached in static fields and created once.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;

using TELTATRA;

public class FBConnector
{
	private static InitDelegate _initDelegate;
	private static HideUnityDelegate _hideUnityDelegate;
 
	private static FacebookDelegate<ILoginResult> _authDelegate;
	private static FacebookDelegate<IGraphResult> _friendsGraphCallback;
	private static FacebookDelegate<IGraphResult> _friendsGraphCallback2;
 

	public static void Awake() {
		if (!FB.IsInitialized) {
			// Initialize the Facebook SDK
			if (_initDelegate == null) {
				_initDelegate = FBInitCallback;
			}
			if (_hideUnityDelegate == null) {
				_hideUnityDelegate = FBOnHideUnity;
			}

			FB.Init(_initDelegate, _hideUnityDelegate);
		} else {
			// Already initialized, signal an app activation App Event
			FB.ActivateApp();
		}
	}

	 private static void FBInitCallback ()
    {
        if (FB.IsInitialized) {
            // Signal an app activation App Event
            FB.ActivateApp();
        } else {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }
	private static void FBOnHideUnity(bool isGameShown) {
	    
	}

	private static void sendFBFriends(List<string> fbids)
	{
		if(fbids.Count <= 0)
		{
			return;
		}

		Dictionary<string, string>  dict = new Dictionary<string, string>();
		dict["m"] = "" + 20;
		dict["pid"] = "" + Game.game.gameData.pid;
		// Ids are joined with commas and no trailing comma, e.g. 11 and 22 give "11,22".
		string s = "";
		foreach(string str in fbids)
		{
			if(s.Length > 0)
			{
				s = s + ",";
			}
			s = s + str;
		}
		dict["friends"] = s + "";
		
		Game.game.server.post(dict);
	}

	public static bool isLoggedInToFB()
	{
		return FB.IsLoggedIn;
	}

	public static void signOutOfFB()
	{
		if(isLoggedInToFB())
		{
			FB.LogOut();
		}
	}

	public static void signInToFB()
	{
		var perms = new List<string>(){"public_profile","user_friends"};
		if (_authDelegate == null) {
			_authDelegate = AuthCallback;
		}
        FB.LogInWithReadPermissions(perms, _authDelegate);
	}
	
	private static void AuthCallback(ILoginResult result) {
	    if (FB.IsLoggedIn) {
	        // AccessToken class will have session details
	        var aToken = Facebook.Unity.AccessToken.CurrentAccessToken;

	       	string fbid = aToken.UserId;
	       	if(Game.game.gameData.fbid == null || Game.game.gameData.fbid.CompareTo(fbid) != 0)
	       	{
	       		Game.game.gameData.fbid = fbid;
	       	}

	        Debug.Log(aToken.UserId);
	        // Print current access token's granted permissions
	        foreach (string perm in aToken.Permissions) {
	            Debug.Log(perm);
	        }

	        getFBFriends();

	    } else {
	        Debug.Log("User cancelled login");
	    }
	}
	
	public static void getFBFriends()
	{
		// One Graph request returns the user's picture and first name plus a first page of up to
		// 100 friends with first name and id.
		string q = "/me?fields=picture,first_name,friends.limit(100).fields(first_name,id)";
		if (_friendsGraphCallback == null) {
			_friendsGraphCallback = gotFBFriends;
		}
		FB.API(q, HttpMethod.GET, _friendsGraphCallback);
	}


	private static void gotFBFriends(IGraphResult result)
	{
		Debug.Log("FB Response:" + result.RawResult);

		JSONObject jsonObj= new JSONObject (result.RawResult);
    	JSONObject friends = jsonObj.GetField("friends");
    	JSONObject paging = friends.GetField("paging");
    	
    	// The first response nests the list under friends.data, while follow-up pages put data and
    	// paging at the top level, as gotFBFriends2 reads them.
    	friends = friends.GetField("data");
    	processFriends(friends, paging);

		// The Facebook first name replaces the game name, changeName is set, the game is saved,
		// and an open menu is asked to refresh its profile.
		string firstName = result.ResultDictionary["first_name"].ToString();
		Game.game.gameData.name = firstName;
		Game.game.gameData.changeName = true;
		Game.game.save();
		if(Game.game.currentMenu != null)
		{
			Game.game.currentMenu.updateProfile = true;
		}
	}

	private static void gotFBFriends2(IGraphResult result)
	{
		Debug.Log("FB Response:" + result.RawResult);

		JSONObject jsonObj= new JSONObject (result.RawResult);
    	JSONObject friends = jsonObj.GetField("data");
    	JSONObject paging = jsonObj.GetField("paging");

		processFriends(friends, paging);
	}

	private static void processFriends(JSONObject friends, JSONObject paging)
	{
		List<string> fbids = new List<string>();
		foreach(JSONObject ele in friends)
		{
			string fbid = ele.GetField("id").ToString();
			// ToString on a string field keeps its JSON quotes, which this strips.
			fbid = fbid.Replace("\"", "");
			Debug.Log("Friends:" + fbid);
			fbids.Add(fbid);
		}

		sendFBFriends(fbids);
		JSONObject next = paging.GetField("next");
		if(next != null)
		{
			string url = paging.ToDictionary()["next"];
			url = url.Replace("\\u00252C", ",");
			url = url.Replace("\\/", "\\");
			string[] parts = url.Split(new char[]{'\\'});
			string s = "";
			// Keeps only the last two pieces rejoined with a backslash, so pieces a, b, c, d give
			// c\d, and a single piece is kept alone.
			for(int i = parts.Length -1; i >= parts.Length - 2 && i >= 0; i--)
			{
				if(s.Length == 0)
				{
					s = parts[i];
				}
				else
				{
					s = parts[i] + "\\" + s;
				}
			}	
			url = s;
			if (_friendsGraphCallback2 == null) {
				_friendsGraphCallback2 = gotFBFriends2;
			}
			FB.API(url, HttpMethod.GET, _friendsGraphCallback2);
		}
	}
}
