// Stand-in for the ad network behind the game's AdManager (in the shape of Unity Ads, UnityEngine.Advertisements): every video shown reports that it finished.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed, Skipped, Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        // The placements shown, in order, for the host and the tests to read.
        public static readonly List<string> shown = new List<string>();

        public static bool IsReady(string placementId)
        {
            return true;
        }

        public static void Show(string placementId, ShowOptions options = null)
        {
            shown.Add(placementId);
            Debug.Log("[Ads] video shown: " + placementId);
            if (options != null && options.resultCallback != null)
                options.resultCallback(ShowResult.Finished);
        }
    }
}
