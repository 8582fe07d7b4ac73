using UnityEngine;
using UnityEngine.UI;
using SylaRiaFramework;

/// <summary>
/// Purchase buttons labelled from the server bind "iab_button_name", one '|' separated label per
/// button.
/// </summary>
public class IABView : MonoBehaviour, IRecieverMessage {

	public GameObject Buy1;
	public GameObject Buy2;
	public GameObject Buy3;
	Text uiText_Title;

	string[] wallOrders;
	string wall_order;
	public void OnRecieve(string callFuncName, GameObject sender, string param) {
		if(callFuncName == "Wall")
		{

			// Button names must look like "X_Y_N"; N is 1-based and passed to OnBuy as a 0-based
			// index, so an unparsable N sends -1.
			string[] s = sender.name.Split('_');
			if(s.Length < 3)
			{
				return;
			}

			int i = 0;
			int.TryParse(s[2],out i);

			InAppBillingManager.instance.OnBuy(i-1);
		}
	}

	// Use this for initialization
	void Start () {

		uiText_Title = transform.FindDeep("Text_Title").GetComponent<Text>();

		uiText_Title.text = App.GetLang("iab_popup_detail");

		Buy1.SetActive(false);
		Buy2.SetActive(false);
		Buy3.SetActive(false);

		// Read once in Start, so later changes to the bind do not relabel the buttons.
		wall_order = Server.GetBind ("iab_button_name");
		if (wall_order == string.Empty) {
			return;
		}

		wallOrders = wall_order.Split(new string[]{"|"},System.StringSplitOptions.RemoveEmptyEntries);

		int num = wallOrders.Length;
		// Only one to three labels show buttons; any other count leaves all three hidden.
		if(num == 1)
		{
			Buy1.SetActive(true);
			Buy1.FindDeep("Text").GetComponent<Text>().text = wallOrders[0];
			Buy2.SetActive(false);
			Buy3.SetActive(false);
		}else if(num == 2)
		{
			
			Buy1.SetActive(true);
			Buy1.FindDeep("Text").GetComponent<Text>().text = wallOrders[0];
			Buy2.SetActive(true);
			Buy2.FindDeep("Text").GetComponent<Text>().text = wallOrders[1];
			Buy3.SetActive(false);
		}else if( num == 3)
		{
			
			Buy1.SetActive(true);
			Buy1.FindDeep("Text").GetComponent<Text>().text = wallOrders[0];
			Buy2.SetActive(true);
			Buy2.FindDeep("Text").GetComponent<Text>().text = wallOrders[1];
			Buy3.SetActive(true);
			Buy3.FindDeep("Text").GetComponent<Text>().text = wallOrders[2];
		}
	}
}
