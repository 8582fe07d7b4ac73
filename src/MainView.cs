/*
 * Drives the main battle screen. Every frame, Update copies the stage, score, tap power, DPS,
 * enemy HP gauge and boss timer from App's static state into the texts, and picks which enemy
 * animation plays. An OnUpdateEnemy message starts a coroutine that waits for App.stagedata, then
 * writes frame commands for the current stage and enemy into the UtilAnimation components. Both
 * paths need entries named Normal, Damage and Destroy in Img_Enemy_Anim.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using SylaRiaFramework;

public class MainView : MonoBehaviour, IRecieverMessage{

	GameObject Img_Enemy;
	GameObject Bt_Bg;


	/// <summary>
	/// The dictionary is keyed by each UtilAnimation's animName, so two components with the same
	/// name make Dictionary.Add throw in Start.
	/// </summary>
	Dictionary<string,UtilAnimation> Img_Enemy_Anim;

	Text uiText_Stage;
	Text uiText_Floor;
	Text uiText_Coin;
	Text uiText_TapDamage;
	Text uiText_Dps;
	Image uiImg_Gage;
	Text uiText_HP;
	Image uiImg_BossTimer;
	Text uiText_BossTimer;
	GameObject Root5;
	bool isInited;
	int oldStage;


	Coroutine coroutine;

	public void OnRecieve(string callFuncName, GameObject sender, string param) {
		Debug.Log("OnRecieve :"+callFuncName);
		if (callFuncName == "OnUpdateEnemy") {
			// Any running coroutine is stopped first, so only the newest request writes the
			// animation commands.
			if(coroutine != null)
			{
				StopCoroutine(coroutine);
			}
			coroutine = StartCoroutine (OnUpdateEnemy ());
		}
	}
	// Use this for initialization
	void Start () {

		Img_Enemy = this.transform.FindDeep("Img_Enemy");
		Bt_Bg = this.transform.FindDeep("Bt_Bg");

		UtilAnimation[] animations_images = Img_Enemy.GetComponents<UtilAnimation>();

		Img_Enemy_Anim = new Dictionary<string,UtilAnimation>();
		for (int i = 0; i < animations_images.Length; i++) 
		{
			Img_Enemy_Anim .Add(animations_images[i].animName,animations_images[i]);
		}


		uiText_Stage = this.transform.FindDeep("Text_Stage").GetComponent<Text>();		
		uiText_Floor  = this.transform.FindDeep("Text_Floor").GetComponent<Text>();
			
		uiText_Coin = this.transform.FindDeep("Text_Coin").GetComponent<Text>();

		uiText_TapDamage = this.transform.FindDeep("Text_TapDamage").GetComponent<Text>();
		uiText_Dps = this.transform.FindDeep("Text_Dps").GetComponent<Text>();

		uiImg_Gage = this.transform.FindDeep("Img_Gage").GetComponent<Image>();
		uiText_HP = this.transform.FindDeep("Text_HP").GetComponent<Text>();


		Root5 = this.transform.FindDeep("Root_5");
		uiText_BossTimer = Root5.transform.FindDeep("Text_Timer").GetComponent<Text>();
	}

	
	// Update is called once per frame
	void Update () {

		// The clear animation takes precedence over a touch. isTouchClock is reset once read, so
		// each touch starts Damage once.
		if (App.isClearAnim) {
			Img_Enemy_Anim["Normal"].isAnimating = false;
			Img_Enemy_Anim["Damage"].isAnimating = false;
			Img_Enemy_Anim["Destroy"].isAnimating = true;
		}else if (App.isTouchClock) {
			Img_Enemy_Anim["Normal"].isAnimating = false;
			Img_Enemy_Anim["Damage"].isAnimating = true;
			Img_Enemy_Anim["Destroy"].isAnimating = false;
			App.isTouchClock = false;
		}

		uiText_Stage.text = "Stage " + (App.loopcnt + 1);
		// The floor counter appears only once loopcnt + 1 reaches stageMax; with stageMax 3 it
		// shows from loopcnt 2 on.
		if (App.loopcnt + 1 >= App.stageMax) {
			uiText_Floor.text = string.Empty+ App.stage + "/"+ (App.stagedata.GetLength(0) - 1) + "番勝負";
		}
		else {
			uiText_Floor.text = string.Empty;
		}

		uiText_Coin.text = "棋力(SCORE):" + System.Environment.NewLine + App.FormatDoubleUnit(App.prod);
		uiText_TapDamage.text = "一手力(TAP):" + System.Environment.NewLine + App.FormatDoubleUnit(App.touchPower);

		if (App.boostTimer > 0) {
			uiText_Dps.text = "戦術力(DPS): " + App.prodBoostSpeed + "倍中"+System.Environment.NewLine + App.FormatDoubleUnit(App.prodSpeed);
		}
		else {
			uiText_Dps.text = "戦術力(DPS):" + System.Environment.NewLine + App.FormatDoubleUnit(App.prodSpeed);
		}

		// Zero max HP leaves the gauge empty and HP below one fills it. Otherwise 30 HP left of
		// 120 gives 1 - 0.25 = 0.75.
		if (App.EnemyMAXHP < 1)
			uiImg_Gage.fillAmount = 0;
		else if (App.enemyHP < 1)
			uiImg_Gage.fillAmount = 1;
		else
		{
			float gageFill = (float) (1d - App.enemyHP / App.EnemyMAXHP);
			gageFill = Mathf.Clamp01(gageFill);
			uiImg_Gage.fillAmount = gageFill;
		}

		// This shows damage dealt over max HP, not the HP remaining.
		uiText_HP.text = string.Empty+App.FormatDoubleUnit(App.EnemyMAXHP - App.enemyHP) + "/" + App.FormatDoubleUnit(App.EnemyMAXHP);

		// Root_5, which holds Text_Timer, is shown only for enemyEvo 1 or higher.
		if (App.enemyEvo >= 1) {
			Root5.SetActive(true);

			uiText_BossTimer.text = string.Empty + App.friendHP.ToString("0.0") + " Sec";
		}
		else {
			Root5.SetActive(false);
		}
	}

	IEnumerator OnUpdateEnemy()
	{
		while (App.stagedata == null) {                                           
			yield return null;
		}

		App.isTouchClock = false;

		// Stages cycle through the stagedata row count minus one. With 11 rows and loopcnt 12,
		// nowStage is 12 % 10 + 1 = 3, so enemyID 5 uses frames such as 3chara5_1_1.
		int nowStage = (App.loopcnt % (App.stagedata.GetLength(0)-1)) + 1;
		string imagepath = string.Empty + nowStage + "chara";

		string enemyImagePath = imagepath + App.enemyID;

		// Enemy IDs 9 and 10 get a multi-frame Destroy sequence, while every other enemy's Destroy
		// reuses its normal frame. In both cases, Damage ends with a change,Normal command.
		if (App.enemyID == 10 || App.enemyID == 9) {
			//"interval,秒,"はそれぞれのアニメーションの1枚の画像を表示する間隔。
			//"asprite"で画像を動かす命令。そのあとの数字や文字列は画像のファイル名。
			string[] normalCommands = {
				"interval,0.05",
				"asprite," + enemyImagePath + "_1_1"
			};

			string[] damageCommands = {
				"interval,0.1",
				"asprite," + enemyImagePath + "_2_1",
				"change,Normal"
			};

			string[] destroyCommands ={
				"interval,0.4",
				"asprite," + enemyImagePath + "_3_1",
				"asprite," + enemyImagePath + "_3_2",
				"asprite," + enemyImagePath + "_3_2",
				"asprite," + enemyImagePath + "_3_3",
				"asprite," + enemyImagePath + "_3_3",
				"asprite," + enemyImagePath + "_3_4",
				"asprite," + enemyImagePath + "_3_4",
				"asprite," + enemyImagePath + "_3_4",
				"asprite," + enemyImagePath + "_3_4",
				"asprite," + enemyImagePath + "_3_4",
				"asprite," + enemyImagePath + "_3_4",
				"asprite," + enemyImagePath + "_3_4"
			};

			Img_Enemy_Anim["Normal"].command =  normalCommands;
			Img_Enemy_Anim["Damage"].command =  damageCommands;
			Img_Enemy_Anim["Destroy"].command =  destroyCommands;

			Img_Enemy_Anim["Normal"].isAnimating = true;
			Img_Enemy_Anim["Damage"].isAnimating = false;
			Img_Enemy_Anim["Destroy"].isAnimating = false;
		}
		else {
			//"interval,秒,"はそれぞれのアニメーションの1枚の画像を表示する間隔。
			//"asprite"で画像を動かす命令。そのあとの数字や文字列は画像のファイル名。
			string[] normalCommands = {
				"interval,0.05",
				"asprite," + enemyImagePath + "_1_1"
			};

			string[] damageCommands = {
				"interval,0.5",
				"asprite," + enemyImagePath + "_2_1",
				"change,Normal"
			};

			string[] destroyCommands ={
				"interval,0.1",
				"asprite," + enemyImagePath + "_1_1"
			};

			Img_Enemy_Anim["Normal"].command =  normalCommands;
			Img_Enemy_Anim["Damage"].command =  damageCommands;
			Img_Enemy_Anim["Destroy"].command =  destroyCommands;

			Img_Enemy_Anim["Normal"].isAnimating = true;
			Img_Enemy_Anim["Damage"].isAnimating = false;
			Img_Enemy_Anim["Destroy"].isAnimating = false;
		}

		// The image is enabled only after the new commands are set.
		Img_Enemy.GetComponent<Image>().enabled = true;

		// The garbage collection runs before the unload, so assets held only by released objects
		// can be freed.
		System.GC.Collect();
		Resources.UnloadUnusedAssets();

	}
}
