/*
 * Holds one player's profile and statistics, built from or updated by string dictionaries keyed by
 * short field names: fromData creates a fresh instance, while mergeData overwrites only the keys
 * present on an existing one. Statistics travel as one comma-separated string that getStats writes
 * and both parsers read back: biggest win, highest league, games played, then one count per
 * finishing place. PlayerDataComparer sorts players by seat order counted forward from a chosen
 * starting seat.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace TELTATRA {
	public class PlayerData {
		
		public int pid;
		public string fbid;
		public DateTime date;
		public int cash;
		public int winnings;
		public string name;
		public string user;
		public string pic;
		/// <summary>
		/// Finish counts per place, indexed from 0; its length of 4 also fixes how many values the
		/// stats string must carry after the first three.
		/// </summary>
		public int[] places = new int[4];

		public bool isYou;
		public int order = -1;
		public int level = 1;
		public float levelPercent;
		public bool isNew;
		public bool online;
		public int biggestWin;
		public int highestLeague;
		public int gamesPlayed;
		public int rank = -1;
		public bool changeName;
		public bool setPic;
		public bool blockAddFriend;
		public string code;
		public bool rateReward;
		public DateTime lastChange=DateTime.Now;
		
		public void save(){
		}
		public void load(){
		}

		/// <summary>
		/// Uses the same pattern as dateFromString, so the two round-trip each other's strings.
		/// </summary>
		public static string dateToString(DateTime date) {
			string FORMAT = "yyyy-MM-dd HH:mm:ss";
			return date.ToString(FORMAT);
		}
		public static DateTime dateFromString(string s) {
			string FORMAT = "yyyy-MM-dd HH:mm:ss"; // same date and time format as in dateToString
			return DateTime.ParseExact(s, FORMAT, null);
		}

		/// <summary>
		/// The "pid" key is required and int.Parse throws if it is missing or not numeric; every
		/// other key is optional, and absent ones keep the field defaults, such as order -1 and
		/// level 1.
		/// </summary>
		public static PlayerData fromData(Dictionary<string, string> data) {
			PlayerData pd = new PlayerData();
			pd.pid = int.Parse(data["pid"]);
			if (data.ContainsKey("cash")) {
				pd.cash = int.Parse(data["cash"]);
			}
			if (data.ContainsKey("winnings")) {
				pd.winnings = int.Parse(data["winnings"]);
			}
			if (data.ContainsKey("name")) {
				pd.name = data["name"];
			}
			if (data.ContainsKey("fbid")) {
				pd.fbid = data["fbid"];
			}
			if (data.ContainsKey("pic")) {
				pd.pic = WWW.UnEscapeURL(data["pic"]);
			}
			if (data.ContainsKey("updated")) {
				pd.date = dateFromString( data["updated"]);
			}
			if (data.ContainsKey("user")) {
				pd.user = data["user"];
			}
			if (data.ContainsKey("order")) {
				pd.order = int.Parse(data["order"]);
			}
			if (data.ContainsKey("code")) {
				pd.code = data["code"];
			}
			if (data.ContainsKey("level")) {
				pd.level = int.Parse(data["level"]);
			}
			if (data.ContainsKey("levelp")) {
				pd.levelPercent = float.Parse(data["levelp"], System.Globalization.CultureInfo.InvariantCulture);
			}
			if (data.ContainsKey("rr")) {
				// Flags arrive as integers; any value above zero counts as true.
				pd.rateReward = int.Parse(data["rr"]) > 0;
			}
			// The string needs at least 3 + places.Length = 7 values, for example
			// "500,100,12,3,4,2,3"; fewer throws an index error and extra values are ignored.
			if (data.ContainsKey("stats")) {
				string sStats = data["stats"];
				Debug.Log(sStats);
				string[] stats = sStats.Split(',');
				int index=0;
				pd.biggestWin = int.Parse(stats[index++]);
				pd.highestLeague = int.Parse(stats[index++]);
				pd.gamesPlayed = int.Parse(stats[index++]);
				for (int i=0;i<pd.places.Length;i++) {
					pd.places[i] = int.Parse(stats[index++]);
				}
			}
			if (data.ContainsKey("isNew")) {
				pd.isNew = int.Parse(data["isNew"]) > 0;
			}
			if (data.ContainsKey("online")) {
				pd.online = int.Parse(data["online"]) > 0;
			}
			// A non-empty fbid replaces pic with the Facebook Graph picture URL, even when a "pic"
			// key was given, because this runs after pic is set.
			if (pd.fbid != null && pd.fbid.Length > 0) {
				pd.pic = "http://graph.facebook.com/" + pd.fbid + "/picture?type=square";
			}
			if (data.ContainsKey("rank")) {
				pd.rank = int.Parse(data["rank"]);
			}

			return pd;
		}

		/// <summary>
		/// Unlike fromData, pid is optional here. The fbid check below uses the current field, so a
		/// previously stored fbid still overrides a pic that arrives on its own.
		/// </summary>
		public void mergeData(Dictionary<string, string> data) {
			if (data.ContainsKey("pid")) {
				pid = int.Parse(data["pid"]);
			}
			if (data.ContainsKey("cash")) {
				cash = int.Parse(data["cash"]);
			}
			if (data.ContainsKey("winnings")) {
				winnings = int.Parse(data["winnings"]);
			}
			if (data.ContainsKey("name")) {
				name = data["name"];
			}
			if (data.ContainsKey("fbid")) {
				fbid = data["fbid"];
			}
			if (data.ContainsKey("pic")) {
				pic = WWW.UnEscapeURL(data["pic"]);
			}
			if (data.ContainsKey("updated")) {
				date = dateFromString( data["updated"]);
			}
			if (data.ContainsKey("user")) {
				user = data["user"];
			}
			if (data.ContainsKey("order")) {
				order = int.Parse(data["order"]);
			}
			if (data.ContainsKey("code")) {
				code = data["code"];
			}
			if (data.ContainsKey("level")) {
				level = int.Parse(data["level"]);
			}
			if (data.ContainsKey("levelp")) {
				levelPercent = float.Parse(data["levelp"], System.Globalization.CultureInfo.InvariantCulture);
			}
			if (data.ContainsKey("rr")) {
				rateReward = int.Parse(data["rr"]) > 0;
			}

			if (data.ContainsKey("stats")) {
				string sStats = data["stats"];
				Debug.Log(sStats);
				string[] stats = sStats.Split(',');
				int index=0;
				biggestWin = int.Parse(stats[index++]);
				highestLeague = int.Parse(stats[index++]);
				gamesPlayed = int.Parse(stats[index++]);
				for (int i=0;i<places.Length;i++) {
					places[i] = int.Parse(stats[index++]);
				}
			}

			if (data.ContainsKey("isNew")) {
				isNew = int.Parse(data["isNew"]) > 0;
			}
			if (data.ContainsKey("online")) {
				online = int.Parse(data["online"]) > 0;
			}
			if (fbid != null && fbid.Length > 0) {
				pic = "http://graph.facebook.com/" + fbid + "/picture?type=square";
			}
			if (data.ContainsKey("rank")) {
				rank = int.Parse(data["rank"]);
			}
		}
		/// <summary>
		/// Returns null without an fbid; it does not fall back to the pic field.
		/// </summary>
		public string getPic() {
			if (fbid != null && fbid.Length > 0) {
				return "http://graph.facebook.com/" + fbid + "/picture?type=square";
			}
			return null;
		}
		public string getStats() {
			string str = biggestWin + "," + highestLeague + "," + gamesPlayed;
			for (int i=0;i<places.Length;i++) {
				str += "," + places[i];
			}
			return str;
		}
		//place is 0 indexed
		public void updateStats(int stake, int winnings, int place) {
			biggestWin = Math.Max(biggestWin, winnings);
			highestLeague = Math.Max(highestLeague, stake);
			gamesPlayed++;
			places[place]++;
		}
		public string getCashString() {
			return getCashString(cash);
		}
		
		/// <summary>
		/// Walks the digits from the right, adding a space before every third one and trimming the
		/// edge, then prefixes one space. Example: 1234567 gives " 1 234 567"; 123 gives " 123".
		/// </summary>
		public  static string getCashString(int cash) {
			string result = cash + string.Empty;
			string plus = string.Empty;
			int t = 0;
			for (int i=result.Length - 1;i >= 0;i--) {
				plus = result[i] + plus;
				t++;
				if (t == 3) {
					t = 0;
					plus = " " + plus;
				}
			}
			return " " + plus.Trim();
		}
	}

	public class PlayerDataComparer : IComparer, IComparer<PlayerData> {
		int order;
		
		public PlayerDataComparer(int o) {
			order = o;
		}

		public int Compare(PlayerData p1, PlayerData p2) {
			// Shifts each order so the reference seat becomes 0 and wraps by 4. With order 2,
			// players at 2, 3, 0, 1 map to 0, 1, 2, 3; with order 0, an unset -1 maps to 3.
			int o1 = p1.order - order;
			if (o1 < 0) o1 += 4;
			int o2 = p2.order - order;
			if (o2 < 0) o2 += 4;
			return o1 - o2;
		}

		/// <summary>
		/// Casts both arguments, so anything other than PlayerData throws InvalidCastException.
		/// </summary>
		int IComparer.Compare(object q, object r) {
			return Compare((PlayerData)q, (PlayerData)r);
		}
	}
}
