using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
///     On "GameManager": the videos. A plain video between levels (none once ads are removed), and
///     rewarded videos whose reward, when the video finishes, is what the caller's lot names.
/// </summary>
public class AdManager : MonoBehaviour
{
    public static AdManager Instance;

    public string videoPlacement = "video";
    public string rewardedPlacement = "rewardedVideo";

    void Awake()
    {
        Instance = this;
    }

    public void ShowVideo()
    {
        if (ZPlayerPrefs.GetInt("ad_delete") == 1)
            return;
        Advertisement.Show(videoPlacement);
    }

    // The gold of the video lot, paid by the server.
    public void ShowRewardedVideo(string lot)
    {
        ShowRewarded(delegate
        {
            SocialManager.Instance.GoldData(lot);
            DevtodevSolitaire.Instance.AddVideoGold();
            DevtodevSolitaire.Instance.VideoGold();
        });
    }

    public void ShowRewardedVideoPacks(string lot)
    {
        ShowRewarded(delegate
        {
            SocialManager.Instance.GoldData(lot);
            DevtodevSolitaire.Instance.AddVideoGold();
            DevtodevSolitaire.Instance.VideoGoldPacks();
        });
    }

    // The reward is the free spin itself, which SpinWheel counts.
    public void ShowRewardedVideoFortuneWheell()
    {
        ShowRewarded(delegate { });
    }

    void ShowRewarded(System.Action reward)
    {
        ShowOptions options = new ShowOptions();
        options.resultCallback = delegate(ShowResult result)
        {
            if (result == ShowResult.Finished)
                reward();
        };
        Advertisement.Show(rewardedPlacement, options);
    }
}
