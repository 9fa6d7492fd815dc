// Stands in for the Facebook SDK (Facebook.Unity). Login succeeds only when the environment variable
// FB_GRAPH names a JSON file {"id":…,"first_name":…,"friends":[{"id":…,"first_name":…},…]}; FB.API then
// answers the /me query and the friends' paging links from that file. Callbacks are called at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    /// <summary>
    /// Only GET exists in this stub; the real enum also has POST and DELETE.
    /// </summary>
    public enum HttpMethod { GET }

    public interface IResult
    {
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult { }

    class Result : ILoginResult, IGraphResult
    {
        public IDictionary<string, object> ResultDictionary { get; set; }
        public string RawResult { get; set; }

        public Result(JObject json)
        {
            RawResult = json.ToString(Newtonsoft.Json.Formatting.None);
            ResultDictionary = json.ToObject<Dictionary<string, object>>();
        }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; internal set; }
        public IEnumerable<string> Permissions { get; internal set; }
    }

    public static class FB
    {
        static JObject graph;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// The onHideUnity delegate is never called here, while the real SDK calls it when a
        /// Facebook dialog hides or shows the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            IsInitialized = true;
            onInitComplete();
        }

        /// <summary>
        /// An empty body in this stub; the real call reports an app activation to Facebook.
        /// </summary>
        public static void ActivateApp() { }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            graph = null;
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            string file = Environment.GetEnvironmentVariable("FB_GRAPH");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                Console.WriteLine("FB login cancelled (no FB_GRAPH file)");
                callback(new Result(new JObject(new JProperty("cancelled", true))));
                return;
            }
            graph = JObject.Parse(File.ReadAllText(file));
            var token = new AccessToken { UserId = (string)graph["id"], Permissions = permissions.ToList() };
            AccessToken.CurrentAccessToken = token;
            Console.WriteLine("FB logged in: " + token.UserId);
            callback(new Result(new JObject(new JProperty("user_id", token.UserId))));
        }

        // Answers "/me?…friends.limit(N)…" with the first page of friends, and a paging link ("…&after=K")
        // with the next page; a page holds N (the query's limit, else 2) friends.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            Console.WriteLine("FB API: " + query);
            Match lm = Regex.Match(query, @"limit[=(](\d+)"), am = Regex.Match(query, @"after=(\d+)");
            int limit = lm.Success ? int.Parse(lm.Groups[1].Value) : 2;
            int after = am.Success ? int.Parse(am.Groups[1].Value) : 0;
            JArray all = (JArray)graph["friends"] ?? new JArray();
            var page = new JObject(new JProperty("data", new JArray(all.Skip(after).Take(limit))), new JProperty("paging", new JObject()));
            if (after + limit < all.Count)
                page["paging"]["next"] = "https://graph.facebook.com/v2.8/" + graph["id"] + "/friends?fields=first_name,id&limit=" + limit + "&after=" + (after + limit);
            if (query.StartsWith("/me"))
            {
                page = new JObject(
                    new JProperty("id", graph["id"]),
                    new JProperty("first_name", graph["first_name"]),
                    new JProperty("picture", JObject.Parse("{\"data\":{\"url\":\"\"}}")),
                    new JProperty("friends", page));
            }
            callback(new Result(page));
        }
    }
}
