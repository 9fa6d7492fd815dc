// Stands in for the JSONObject library (a JSON tree with list/str/n access), built on Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
    readonly JToken tok;
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();

    JSONObject(JToken tok)
    {
        this.tok = tok;
        if (tok is JObject o)
        {
            foreach (JProperty p in o.Properties())
            {
                keys.Add(p.Name);
                list.Add(new JSONObject(p.Value));
            }
        }
        else if (tok is JArray a)
        {
            foreach (JToken c in a) list.Add(new JSONObject(c));
        }
    }

    public JSONObject(Dictionary<string, string> dic)
        : this(new JObject(dic.Select(kv => new JProperty(kv.Key, kv.Value)))) { }

    /// <summary>
    /// maxDepth, storeExcessLevels and strict are ignored here, and the whole text is parsed.
    /// </summary>
    public JSONObject(string json, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
        : this(parse(json)) { }

    static JToken parse(string json)
    {
        using (var r = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            return JToken.ReadFrom(r);
    }

    static string text(JToken t)
    {
        switch (t.Type)
        {
            case JTokenType.String: return (string)t;
            case JTokenType.Boolean: return (bool)t ? "true" : "false";
            case JTokenType.Integer:
            case JTokenType.Float: return Convert.ToString(((JValue)t).Value, CultureInfo.InvariantCulture);
            default: return t.ToString(Formatting.None);
        }
    }

    public string str => tok is JValue v && v.Value != null ? text(tok) : null;

    public float n => tok is JValue v && v.Value != null ? (float)tok : 0;

    public JSONObject GetField(string name)
    {
        int i = keys.IndexOf(name);
        return i < 0 ? null : list[i];
    }

    public JSONObject this[string name] => GetField(name);

    public List<JSONObject>.Enumerator GetEnumerator() => list.GetEnumerator();

    /// <summary>
    /// Nested objects and arrays go in here as JSON text, where the real library leaves such fields
    /// out.
    /// </summary>
    public Dictionary<string, string> ToDictionary()
    {
        var d = new Dictionary<string, string>();
        for (int i = 0; i < keys.Count; i++) d[keys[i]] = text(list[i].tok);
        return d;
    }

    public string Print(bool pretty = false) => tok.ToString(pretty ? Formatting.Indented : Formatting.None);

    public override string ToString() => Print();
}
