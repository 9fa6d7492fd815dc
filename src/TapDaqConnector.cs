/*
 * Runs rewarded video ads through the Tapdaq SDK and pays the player for watching. Start
 * initialises the SDK. OnEnable subscribes static handlers to its config-loaded, ad-available and
 * ad-closed events, and OnDisable unsubscribes them. Once the config loads, a video tagged
 * "rewarded" is requested. When it becomes available, a flag is set and the game's adsEvent fires
 * so listeners can refresh. Closing an ad credits the reward, saves, clears the flag and requests
 * the next video.
 */
using System;
using TELTATRA;
using UnityEngine;

public class TapDaqConnector
{
    private static bool adAvailable;

    /// <summary>
    /// Each delegate is created once and cached in its field, so repeated enable calls reuse the
    /// same instance.
    /// </summary>
    private static Action configLoadedAddHandler;

    private static Action<Tapdaq.TDAdEvent> adAvailableAddHandler;

    private static Action<Tapdaq.TDAdEvent> adClosedAddHandler;

    private static Action configLoadedRemoveHandler;

    private static Action<Tapdaq.TDAdEvent> adAvailableRemoveHandler;

    private static Action<Tapdaq.TDAdEvent> adClosedRemoveHandler;

    public static void Start()
    {
        Debug.Log("Tapdaq start");
        Tapdaq.AdManager.Init();
    }

    public static void OnEnable()
    {
        Debug.Log("Tapdaq onEnable");
        if (TapDaqConnector.configLoadedAddHandler == null)
        {
            TapDaqConnector.configLoadedAddHandler = TapDaqConnector.OnTapdaqConfigLoaded;
        }
        Tapdaq.TDCallbacks.TapdaqConfigLoaded += TapDaqConnector.configLoadedAddHandler;
        if (TapDaqConnector.adAvailableAddHandler == null)
        {
            TapDaqConnector.adAvailableAddHandler = TapDaqConnector.OnAdAvailable;
        }
        Tapdaq.TDCallbacks.AdAvailable += TapDaqConnector.adAvailableAddHandler;
        if (TapDaqConnector.adClosedAddHandler == null)
        {
            TapDaqConnector.adClosedAddHandler = TapDaqConnector.OnAdClosed;
        }
        Tapdaq.TDCallbacks.AdClosed += TapDaqConnector.adClosedAddHandler;
    }

    public static void OnDisable()
    {
        Debug.Log("Tapdaq onDisable");
        // Removal caches its own delegates. .NET delegate equality compares method and target, so
        // these still remove the handlers added in OnEnable.
        if (TapDaqConnector.configLoadedRemoveHandler == null)
        {
            TapDaqConnector.configLoadedRemoveHandler = TapDaqConnector.OnTapdaqConfigLoaded;
        }
        Tapdaq.TDCallbacks.TapdaqConfigLoaded -= TapDaqConnector.configLoadedRemoveHandler;
        if (TapDaqConnector.adAvailableRemoveHandler == null)
        {
            TapDaqConnector.adAvailableRemoveHandler = TapDaqConnector.OnAdAvailable;
        }
        Tapdaq.TDCallbacks.AdAvailable -= TapDaqConnector.adAvailableRemoveHandler;
        if (TapDaqConnector.adClosedRemoveHandler == null)
        {
            TapDaqConnector.adClosedRemoveHandler = TapDaqConnector.OnAdClosed;
        }
        Tapdaq.TDCallbacks.AdClosed -= TapDaqConnector.adClosedRemoveHandler;
    }

    private static void OnTapdaqConfigLoaded()
    {
        Debug.Log("Tapdaq loaded");
        Tapdaq.AdManager.LoadRewardedVideo("rewarded");
    }

    /// <summary>
    /// Runs for any closed ad without checking its tag, and pays Economy.adReward every time.
    /// </summary>
    private static void OnAdClosed(Tapdaq.TDAdEvent e)
    {
        Game.game.gameData.cash += Economy.adReward;
        Game.game.save();
        Game.game.showGotCash(Economy.adReward);
        GAConnector.sourceAdIncome();
        TapDaqConnector.adAvailable = false;
        Game.game.adsEvent.Invoke();
        // Requests the next video at once, so one may be ready by the following showAd.
        Tapdaq.AdManager.LoadRewardedVideo("rewarded");
    }

    public static bool isAdAvailable()
    {
        return TapDaqConnector.adAvailable;
    }

    private static void OnAdAvailable(Tapdaq.TDAdEvent e)
    {
        Debug.Log("Ad Available");
        // Only the rewarded tag sets the flag. Other ads are just logged.
        if (e.tag == "rewarded")
        {
            Debug.Log("TD Ad TAG:" + e.tag);
            TapDaqConnector.adAvailable = true;
            Game.game.adsEvent.Invoke();
        }
    }

    public static void showAd()
    {
        // In the macOS editor no ad is shown; the reward path runs directly with a null event.
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            TapDaqConnector.OnAdClosed(null);
            return;
        }
        if (TapDaqConnector.adAvailable)
        {
            Tapdaq.AdManager.ShowRewardVideo("rewarded");
        }
        else
        {
            // With no ad ready, another load is requested and the player is told on the current
            // menu's canvas.
            Tapdaq.AdManager.LoadRewardedVideo("rewarded");
            Notification.showMessage("No Reward Available", Game.game.currentMenu.canvas, null);
        }
    }
}
