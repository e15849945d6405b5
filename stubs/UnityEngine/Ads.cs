// Stand-in for the ad service (Unity Ads, UnityEngine.Advertisements): every ad is ready and answers Finished, unless a test sets the next result.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static ShowResult? next;

        public static void Initialize(string gameId, bool testMode) { }
        public static bool IsReady(string placementId) { return true; }

        /// <summary>Answers at once through options.resultCallback.</summary>
        public static void Show(string placementId, ShowOptions options)
        {
            var r = next ?? ShowResult.Finished;
            next = null;
            if (options != null && options.resultCallback != null) options.resultCallback(r);
        }

        /// <summary>Only a test's own call: the next Show answers r (one show).</summary>
        public static void SetNextResult(ShowResult r) { next = r; }

        internal static void Reset() { next = null; }
    }
}
