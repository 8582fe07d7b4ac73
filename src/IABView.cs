/*
 * Shows up to three purchase buttons labelled from the server bind "iab_button_name", a
 * '|'-separated list, and starts a purchase when one is pressed. Start sets the buttons once, and
 * an empty bind leaves all three hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using SylaRiaFramework;

public class IABView : MonoBehaviour, IRecieverMessage {

	public GameObject Buy1;
	public GameObject Buy2;
	public GameObject Buy3;
	Text uiText_Title;

	string[] buttonNames;
	string iab_button_name;
	public void OnRecieve(string callFuncName, GameObject sender, string param) {
		if(callFuncName == "Wall")
		{

			// The third '_'-separated part of the sender's name is the one-based button number,
			// and OnBuy gets it zero-based, so a name ending in _2 buys index 1.
			string[] nameParts = sender.name.Split('_');
			if(nameParts.Length < 3)
			{
				return;
			}

			int i = 0;
			int.TryParse(nameParts[2],out i);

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

		iab_button_name = Server.GetBind ("iab_button_name");
		if (iab_button_name == string.Empty) {
			return;
		}

		buttonNames = iab_button_name.Split(new string[]{"|"},System.StringSplitOptions.RemoveEmptyEntries);

		// A count above three leaves every button hidden, and each shown button gets the name at
		// its own position.
		int num = buttonNames.Length;
		if(num == 1)
		{
			Buy1.SetActive(true);
			Buy1.FindDeep("Text").GetComponent<Text>().text = buttonNames[0];
			Buy2.SetActive(false);
			Buy3.SetActive(false);
		}else if(num == 2)
		{
			
			Buy1.SetActive(true);
			Buy1.FindDeep("Text").GetComponent<Text>().text = buttonNames[0];
			Buy2.SetActive(true);
			Buy2.FindDeep("Text").GetComponent<Text>().text = buttonNames[1];
			Buy3.SetActive(false);
		}else if( num == 3)
		{
			
			Buy1.SetActive(true);
			Buy1.FindDeep("Text").GetComponent<Text>().text = buttonNames[0];
			Buy2.SetActive(true);
			Buy2.FindDeep("Text").GetComponent<Text>().text = buttonNames[1];
			Buy3.SetActive(true);
			Buy3.FindDeep("Text").GetComponent<Text>().text = buttonNames[2];
		}
	}
}
