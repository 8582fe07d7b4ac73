// Stand-ins for the outside services the game calls and that can't be had here: the ad networks
// (AdManager, CARewardManager, TapjoyLib, AD_NoahManager), in-app billing (InAppBillingManager) and
// the social networks (SNSManager). Each only logs what it was asked: no ad shows, nothing is sold or
// granted, nothing is posted.
using UnityEngine;

public class AdManager {
	public static AdManager ins = new AdManager();
	public void ShowInterstitial(string name, System.Action callback) { Debug.Log("Ad: interstitial " + name); }
	public void DeactiveInterstitial() { Debug.Log("Ad: interstitial hidden"); }
	public void ShowRewardVideo() { Debug.Log("Ad: chartboost reward video"); }
}

public class CARewardManager {
	public static CARewardManager instance = new CARewardManager();
	public void OnOpen() { Debug.Log("Ad: ca offer wall"); }
}

public class TapjoyLib {
	public static TapjoyLib instance = new TapjoyLib();
	public void GetShowOffers() { Debug.Log("Ad: tapjoy offer wall"); }
}

public class AD_NoahManager {
	public static AD_NoahManager instance = new AD_NoahManager();
	// Whether the wall has offers: true unless a test says otherwise.
	public bool isOpenWall = true;
	public bool IsOpenWallCheck() { return isOpenWall; }
	public void OpenWall() { Debug.Log("Ad: noah offer wall"); }
}

// Always answers unpaid.
public class InAppBillingManager {
	public static InAppBillingManager instance = new InAppBillingManager();
	public void OnBuy(int index) { Debug.Log("Billing: item " + index + " unpaid, nothing granted"); }
}

public class SNSManager {
	public static SNSManager instance = new SNSManager();
	public void PostToTwitter(string text, string url, string imagePath) { Debug.Log("Twitter: " + text + " " + url + " " + imagePath); }
	public void PostToFacebook(string text, string url, string imagePath) { Debug.Log("Facebook: " + text + " " + url + " " + imagePath); }
}
