/*
 * Sends a dictionary as encrypted JSON to a game server and hands the decrypted reply to a
 * callback, either as a flat dictionary or as the JSON object. The server URL comes from
 * PlayerPrefs, or from a locator request that the constructor starts in the editor, when no URL is
 * saved, or when the saved version differs from Application.version. Each post runs as a coroutine
 * on the shared game object and first waits for locating to finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CHServer {
  private string url = null;
  /// <summary>
  /// Becomes true once locating ends, whether or not it succeeded; _post polls it every frame.
  /// </summary>
  bool located = false;
  Crypto crypto;

  string locator = "http://203.0.113.10/locator.php?game=CH";

  public CHServer() {
    crypto = new Crypto("CRYPTO_KEY_PLACEHOLDER");
    if (PlayerPrefs.HasKey("server")) url = PlayerPrefs.GetString("server");
    if (TELTATRA.Game.isEditor() || url == null || !PlayerPrefs.HasKey("version") || PlayerPrefs.GetString("version") != Application.version) {
      TELTATRA.Game.game.StartCoroutine(_locate());
    } else {
      located = true;
    }
  }

  public void post(Dictionary<string, string> data, PostDelegate callB = null, object obj = null) {
    TELTATRA.Game.game.StartCoroutine(_post(data, callB, null, obj));
  }

  public void post(Dictionary<string, string> data, PostJDelegate callB, object obj = null) {
    TELTATRA.Game.game.StartCoroutine(_post(data, null, callB, obj));
  }

  IEnumerator _locate() {
    string last = url;
    string lurl = locator;
    if(last != null)
		lurl += "&l="+last;
    WWW www = new WWW(lurl);
    yield return www;
    Debug.Log("Locator Response:" + www.text);
    Debug.Log("Server:" + url);
    // On a locator error url keeps its saved value, which may be null, but located is still set so
    // waiting posts go ahead.
    if (string.IsNullOrEmpty(www.error)) {
      // The locator reply is used as a base address with the server path appended; saving it with
      // the current version lets later launches skip locating.
      url = www.text + "ChickenH/V1.0/server.php";
      PlayerPrefs.SetString("server", url);
      PlayerPrefs.SetString("version", Application.version);
    }
    located = true;
  }

  IEnumerator _post(Dictionary<string, string> data, PostDelegate callB, PostJDelegate callJB = null, object obj = null) {
    // Posts made before locating finishes are held here, one frame at a time, rather than sent to
    // a missing URL.
    while(!located) {
      yield return null;
    }
    JSONObject jobj = new JSONObject(data);
    string msg = jobj.Print(false);
    Debug.Log("Msg:" + msg);

    msg = crypto.encrypt(msg);
    Debug.Log("EMsg:" + msg);
    WWWForm form = new WWWForm();
    form.AddField("d", msg);
    WWW www = new WWW(url, form);
    yield return www;
    Debug.Log("Response:" + www.text);
    if (string.IsNullOrEmpty(www.error)) {
      string json = crypto.decrypt(www.text);
      Debug.Log("DResponse:" + json);
      jobj = new JSONObject(json, -2, false, false);
    } else {
      // A failed request answers as the server answers a refused one.
      Debug.LogError("Post failed: " + www.error);
      jobj = new JSONObject(new Dictionary<string, string> { { "error", www.error } });
    }
    // The same reply reaches whichever callback the chosen post overload supplied.
    Dictionary<string, string> ret = jobj.ToDictionary();
    if (callB != null) callB(ret, obj);
    if (callJB != null) callJB(jobj, obj);
  }
}
