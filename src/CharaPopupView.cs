/*
 * Shows a popup for the character picked through the SystemManager bind entries "selectNum" and
 * "charaEvo", and shares that character's image to Twitter or Facebook. OnEnable fills the image
 * and texts; OnRecieve reads the same two entries again when a share message arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using SylaRiaFramework;

public class CharaPopupView : MonoBehaviour, IRecieverMessage {

	GameObject Img_Chara = null;
	Image uiImg_Chara;
	Text uiText_Title;
	Text uiText_Detail;
	Text uiText_Param;

	/// <summary>
	/// Any message other than the two share names is only logged. Both posts attach the PNG at
	/// chara_popup/{selectNum}_{charaEvo}.png under the persistent data path. For example,
	/// selectNum 3 and charaEvo 2 give chara_popup/3_2.png.
	/// </summary>
	public void OnRecieve(string callFuncName, GameObject sender, string param) {
		Debug.Log("OnRecieve :"+callFuncName);

		int selectNum = (int)SystemManager.instance.bind["selectNum"];
		int charaEvo = (int)SystemManager.instance.bind["charaEvo"];

		if(callFuncName == "OnTwitter")
		{
			SNSManager.instance.PostToTwitter(Server.GetBind("share_text_"+User.languageFile),Server.GetBind("share_url"), Application.persistentDataPath +"/chara_popup/"+selectNum+"_"+charaEvo+".png");
		}
		if(callFuncName == "OnFacebook")
		{
			SNSManager.instance.PostToFacebook(Server.GetBind("share_text_"+User.languageFile),Server.GetBind("share_url"), Application.persistentDataPath +"/chara_popup/"+selectNum+"_"+charaEvo+".png");
		}
	}

	void OnEnable()
	{
		// Each lookup runs only while its field is null, so the tree is searched on the first
		// enable and later enables just refresh the content.
		if (Img_Chara == null) {
			Img_Chara = this.gameObject.FindDeep("Img_Chara");
		}

		if (uiImg_Chara == null) {
			uiImg_Chara = this.gameObject.FindDeep("Img_Chara").GetComponent<Image>();
		}

		if (uiText_Title == null) {
			uiText_Title = this.gameObject.FindDeep("Text_Title").GetComponent<Text>();
		}

		if (uiText_Detail == null) {
			uiText_Detail = this.gameObject.FindDeep("Text_Detail").GetComponent<Text>();
		}

		if (uiText_Param == null) {
			uiText_Param = this.gameObject.FindDeep("Text_Param").GetComponent<Text>();
		}

		int selectNum = (int)SystemManager.instance.bind["selectNum"];
		int charaEvo = (int)SystemManager.instance.bind["charaEvo"];
		// The displayed image is the current evolution's, the same one that sharing uses.
		Img_Chara.GetComponent<ImageSetterAfterLoading>().path = "chara_popup/"+selectNum+"_"+charaEvo;
		Img_Chara.GetComponent<ImageSetterAfterLoading>().Load();

		// Column 7 holds one name per evolution separated by '|'; charaEvo must not exceed the
		// number of entries or evoNames[charaEvo-1] throws.
		string[] evoNames=App.chara[selectNum-1][7].Split('|');

		// selectNum is one-based, so selectNum 1 reads index 0 of App.chara, App.charaNum and
		// App.charaSpeed.
		long num=App.charaNum[selectNum-1];

		uiText_Title.text=evoNames[charaEvo-1]+" LV."+num;
		uiText_Detail.text=App.Rep(App.chara[selectNum-1][8]);
		// The first character shows tap power; every other character shows its own App.charaSpeed
		// entry as DPS.
		if(selectNum==1)
		{
			uiText_Param.text=App.FormatDoubleUnit(App.touchPower)+" TAP POWER";
		}
		else
		{
			uiText_Param.text=App.FormatDoubleUnit(App.charaSpeed[selectNum-1])+" DPS";
		}
			
	}
}
