/*
 * Shows up to four free-reward buttons ordered by the server bind "wall_order", a '|'-separated
 * list of ad providers, and opens the matching provider when a button is pressed. Update rebuilds
 * wallOrders every frame and drops "noah" when its wall can't open. OnRecieve reads that array, so
 * a press only works after Update has seen a non-empty order.
 */
using UnityEngine;
using UnityEngine.UI;
using SylaRiaFramework;

public class FreeView : MonoBehaviour, IRecieverMessage {

	public GameObject Free1;
	public GameObject Free2;
	public GameObject Free3;
	public GameObject Free4;
	Text uiText_Title;

	string[] wallOrders;
	string wall_order;
	public void OnRecieve(string callFuncName, GameObject sender, string param) {
		if(callFuncName == "Wall")
		{

			// The button's one-based position is the third '_'-separated part of its name, so a
			// sender named Bt_Free_2 maps to wallOrders[1].
			string[] nameParts = sender.name.Split('_');
			if(nameParts.Length < 3)
			{
				return;
			}

			int i = 0;
			int.TryParse(nameParts[2],out i);

			if(wallOrders.Length < i)
			{
				return;
			}

			// Each known provider first turns off the interstitial before opening its own offer
			// screen; an unknown name does nothing.
			switch(wallOrders[i-1])
			{
				case "ca":
					AdManager.ins.DeactiveInterstitial();
					CARewardManager.instance.OnOpen();
					break;
				case "tapjoy":
					AdManager.ins.DeactiveInterstitial();
					TapjoyLib.instance.GetShowOffers();
					break;
				case "noah":
					AdManager.ins.DeactiveInterstitial();
					AD_NoahManager.instance.OpenWall();
					break;
				case "chartboost":
					AdManager.ins.DeactiveInterstitial();
					AdManager.ins.ShowRewardVideo();
					break;
			}
		}
	}

	// Use this for initialization
	void Start () {
		uiText_Title = transform.FindDeep("Text_Title").GetComponent<Text>();

		uiText_Title.text = App.GetLang("free_popup_detail");

		Free1.SetActive(false);
		Free2.SetActive(false);
		Free3.SetActive(false);
		Free4.SetActive(false);

	}
	
	// Update is called once per frame
	void Update () {

		wall_order = Server.GetBind ("wall_order");
		if (wall_order == string.Empty) {
			return;
		}

		if(!AD_NoahManager.instance.IsOpenWallCheck())
		{
			// Removing "noah" can leave an empty slot, as in "ca||tapjoy", which
			// RemoveEmptyEntries then drops.
			wall_order = wall_order.Replace("noah",string.Empty);
		}

		wallOrders = wall_order.Split(new string[]{"|"},System.StringSplitOptions.RemoveEmptyEntries);

		int num = wallOrders.Length;
		// Only one to four entries change the buttons; any other count leaves them as they were.
		if(num == 1)
		{
			Free1.SetActive(true);
			Free2.SetActive(false);
			Free3.SetActive(false);
			Free4.SetActive(false);
			// Only the single-button case relabels its text.
			Free1.FindDeep("Text").GetComponent<Text>().text = "Free";
		}else if(num == 2)
		{

			Free1.SetActive(true);
			Free2.SetActive(true);
			Free3.SetActive(false);
			Free4.SetActive(false);
		}else if( num == 3)
		{

			Free1.SetActive(true);
			Free2.SetActive(true);
			Free3.SetActive(true);
			Free4.SetActive(false);
		}else if( num == 4)
		{

			Free1.SetActive(true);
			Free2.SetActive(true);
			Free3.SetActive(true);
			Free4.SetActive(true);
		}

	}
}
