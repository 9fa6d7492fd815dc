// Stands in for the Tapdaq ads SDK: the config loads at Init, a requested rewarded video is available at
// once, and showing it stands for the watched ad (AdClosed).
using System;

namespace Tapdaq
{
    public class TDAdEvent
    {
        public string tag;

        public TDAdEvent(string tag)
        {
            this.tag = tag;
        }
    }

    public static class TDCallbacks
    {
        public static Action TapdaqConfigLoaded;
        public static Action<TDAdEvent> AdAvailable;
        public static Action<TDAdEvent> AdClosed;
    }

    public static class AdManager
    {
        public static void Init()
        {
            Console.WriteLine("Tapdaq config loaded");
            TDCallbacks.TapdaqConfigLoaded?.Invoke();
        }

        public static void LoadRewardedVideo(string tag)
        {
            TDCallbacks.AdAvailable?.Invoke(new TDAdEvent(tag));
        }

        public static void ShowRewardVideo(string tag)
        {
            Console.WriteLine("Tapdaq rewarded video watched: " + tag);
            TDCallbacks.AdClosed?.Invoke(new TDAdEvent(tag));
        }
    }
}
