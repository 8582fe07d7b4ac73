/*
 * Routes string-named messages received through IRecieverMessage to view switching, tap damage,
 * stage changes and tutorial steps for the main game screen. Start must run first: it fills View
 * from the direct children of this object, and every later step looks views up in it by name.
 * OnOpenView hides every view except MainView and first records which views were active in
 * oldView. OnBackView either advances the tutorial, keyed by PlayerPrefs values, or restores that
 * snapshot. Interstitial ads are paced by static counters, with thresholds read from Server binds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using SylaRiaFramework;

using UnityEngine.EventSystems;

public class MainController : MonoBehaviour, IRecieverMessage {
	// ヴュ
	Dictionary< string, GameObject > View;
	/// <summary>
	/// Active state of each view, captured just before OnOpenView hides them; OnBackView's last
	/// branch reopens the views marked true, and it stays null until the first OnOpenView.
	/// </summary>
	Dictionary< string, bool > oldView;

	/// <summary>
	/// Static, so one count is shared by the PartyView, ItemView and StatusView footer opens and
	/// survives across instances.
	/// </summary>
	static int adCounterOnFooterButton = 0;
	/// <summary>
	/// Looked up once in Start; the tap code uses them for the damage position and as parents for
	/// the effect prefabs.
	/// </summary>
	GameObject Img_Enemy, Effect_Tishibuki, Effect_Tap;
	/// <summary>
	/// Relative to Application.persistentDataPath; the share flow deletes this file before taking a
	/// new screenshot.
	/// </summary>
	public string temporaryScreenshotFilename = "Img/src.png";

	/// <summary>
	/// Dispatches on callFuncName; a name that matches no branch is only logged.
	/// </summary>
	public void OnRecieve( string callFuncName, GameObject sender, string param ) {
		Debug.Log( "OnRecieve :" + callFuncName );

		if( callFuncName == "OnOpenView" ) {
			// Views cannot be opened until tutorial_progress exists, and OnBackView is what first
			// writes it (as 2), so until then only the cancel sound plays.
			if ( !PlayerPrefs.HasKey("tutorial_progress")) {
				SoundManager.instance.Play( "se/cancel.mp3" );
				return;
			}
			// リソースの破棄
			System.GC.Collect();
			Resources.UnloadUnusedAssets();

			// OnOpenView
			OnOpenView( sender, param );
		} else if( callFuncName == "OnBackView" ) {
			SoundManager.instance.Play( "se/cancel.mp3" );
			OnBackView();
		} else if( callFuncName == "OnTapDamage" ) {
			TouchProdProcess();
		} else if( callFuncName == "OnBackStage" ) {
			SoundManager.instance.Play( "se/ok.mp3" );

			// A missing or non-numeric boss_timer bind gives a max HP of 30, and friendHP is then
			// refilled to that max.
			if( !double.TryParse( Server.GetBind( "boss_timer", 0 ), out App.FriendMAXHP ) ) {
				App.FriendMAXHP = 30.0;
			}

			App.friendHP = App.FriendMAXHP;
			// Clearing every animation flag stops a clear or game-over state from the old floor
			// carrying into the new one.
			App.isCoinGetAnim = false;
			App.isClearAnim = false;
			App.isEffectAnim = false;
			App.isGameOverAnim = false;
			App.isRetryStageAnim  = false;

			// With N as stagedata's row count minus one, this takes floor back N from the start of
			// its block of N floors; under integer division, N=10 and floor=13 give 10-10+1 = 1.
			App.floor = (((App.floor-1)/(App.stagedata.GetLength(0)-1))*(App.stagedata.GetLength(0)-1))
					-(App.stagedata.GetLength(0)-1)+1;
			App.stage = 1;
			App.loopcnt--;
			App.LoadFloorData();
			// Sent after LoadFloorData so that MainView's OnUpdateEnemy runs once the new floor's
			// data is loaded.
			ExecuteEvents.Execute<IRecieverMessage>(transform.FindDeep("MainView").gameObject,null,(recieveTarget,y) => { recieveTarget.OnRecieve( "OnUpdateEnemy", this.gameObject, "" ); });
		} else if( callFuncName == "OnNextStage" ) {
			SoundManager.instance.Play( "se/ok.mp3" );

			if( !double.TryParse( Server.GetBind( "boss_timer", 0 ), out App.FriendMAXHP ) ) {
				App.FriendMAXHP = 30.0;
			}
			App.friendHP = App.FriendMAXHP;

			App.isCoinGetAnim = false;
			App.isClearAnim = false;
			App.isEffectAnim = false;
			App.isGameOverAnim = false;
			App.isRetryStageAnim  = false;

			App.stage = 1;
			App.loopcnt++;
			// Moves floor to the start of the next block of N floors; under integer division, N=10
			// and floor=13 give 10+10+1 = 21.
			App.floor = (((App.floor-1)/(App.stagedata.GetLength(0)-1))*(App.stagedata.GetLength(0)-1))
					+(App.stagedata.GetLength(0)-1)+1;
			App.LoadFloorData();
			ExecuteEvents.Execute<IRecieverMessage>(transform.FindDeep("MainView").gameObject,null,(recieveTarget,y) => { recieveTarget.OnRecieve( "OnUpdateEnemy", this.gameObject, "" ); });
		} else if( callFuncName == "OnTutorialView" ) {
			SoundManager.instance.Play( "se/ok.mp3" );
			View[ "MainView" ].SetActive( true );
			View[ "TutorialView" ].SetActive( true );
			View[ "TutorialArrowView" ].SetActive( false );

			Text TutorialText = View["TutorialView"].FindDeep( "Text_Title" ).GetComponent<Text>();
			// OnOpenView sends param values 3 to 6 here, giving keys such as tutorial_mes_3.
			TutorialText.text = App.GetLang( "tutorial_mes_" + param );
		} else if( callFuncName == "OnTutorialArrowView" ) {
			SoundManager.instance.Play( "se/ok.mp3" );
			View[ "MainView" ].SetActive( true );
			View[ "TutorialView" ].SetActive( false );
			View[ "TutorialArrowView" ].SetActive( true );

			// Only the child named Img_Arrow_<param> stays visible, so param "2" shows Img_Arrow_2
			// and hides every other child, the text included.
			foreach( Transform tf in View[ "TutorialArrowView" ].transform ) {
				if( tf.name == "Img_Arrow_"+param ) {
					tf.gameObject.SetActive( true );
				} else {
					tf.gameObject.SetActive( false );
				}
			}
		} else if( callFuncName == "OnTutorialArrowViewClose" ) {
			SoundManager.instance.Play( "se/cancel.mp3" );
			// param is the name of the object to remove, found with GameObject.Find.
			UnityEngine.Object.Destroy( GameObject.Find( param ) );
		}
	}

	static int tapInterstitialCnt = 0;
	/// <summary>
	/// Handles one tap: it paces the tap ad, spawns a tap effect, and applies touchPower as damage
	/// while the enemy is alive.
	/// </summary>
	private void TouchProdProcess(){
		// isClearAnim is set from AddDamage below, so once a hit clears the enemy, further taps
		// are ignored until the flag is reset elsewhere.
		if( App.isClearAnim || App.isTouchAble == false ) {
			// アニメーション中はタップを受け付けない
			return;
		}

		var tapInterstitialMax = 0;
		// If the server value is missing or not a number, the tap ad interval falls back to 5,
		// like the footer's.
		if( !int.TryParse( Server.GetBind( "tap_interstitial_cnt", 0 ), out tapInterstitialMax ) ) {
			tapInterstitialMax = 5;
		}

		tapInterstitialCnt++;
		Debug.Log( string.Format( "tap{0}/{1}", tapInterstitialCnt, tapInterstitialMax ) ); 
		// With a max of 5, the ad shows on the 5th tap and the count restarts at 0; a max of 0 or
		// below shows it on every tap.
		if( tapInterstitialCnt >= tapInterstitialMax ) {
			if( AdManager.ins != null ) {
				AdManager.ins.ShowInterstitial( "tap_inter", null );
			}
			tapInterstitialCnt = 0;
		}

		// The world point is used as a local position under Effect_Tap.
		var clickPosition = Camera.main.ScreenToWorldPoint( Input.mousePosition );
		var instance = Instantiate(Resources.Load("Prefab/GameMain/MainView/Img_Tap")) as GameObject;

		// エフェクトを追加
		instance.transform.SetParent( Effect_Tap.transform );
		instance.transform.localPosition = new Vector3( clickPosition.x, clickPosition.y, 0 );
		instance.transform.localScale = new Vector3( 1,1,1 );
		Destroy(instance, 0.5f);

		App.isTouchClock = true;
		App.tapCnt++;
		if( App.enemyHP >0 ) {
			// AddDamage is given a negative amount; its bool result decides whether the clear
			// animation starts.
			App.isClearAnim = App.AddDamage( -App.touchPower, true );
			if( App.touchPower > App.highDamage ) {
				App.highDamage = App.touchPower;
			}
			App.isTouchAnim = true;

			// Below 25 frames per second (deltaTime over 0.04, e.g. 0.05 is 20 fps) the sound,
			// damage number and blood effect are skipped, but the damage above is still applied.
			if( (1f / Time.deltaTime) >= 25f ) {
				SoundManager.instance.Play( "se/touch.mp3" );
				Vector3 c = Img_Enemy.GetComponent<Image>().sprite.bounds.center;
				// The sprite's bounds centre is subtracted on x and added on y, then shifted by
				// (60, 90); the damage number is scattered up to 100 units around this point.
				Vector3 v = (Img_Enemy.transform.position + new Vector3( -c.x, c.y )) + new Vector3( 60, 90, 0 );

				// ダメージ表示
				DamageDisp.instance.Init( "+"+ App.FormatDoubleUnit(App.touchPower), new Vector3( 
					UnityEngine.Random.Range( v.x-100, v.x+100 ),
					UnityEngine.Random.Range( v.y-100, v.y+100 ),
					-6f ) );

				// エフェクトを追加
				var instance2 = Instantiate(Resources.Load("Prefab/GameMain/MainView/Img_Tishibuki")) as GameObject;
				instance2.transform.SetParent( Effect_Tishibuki.transform );
				instance2.transform.localPosition = new Vector3( v.x-40+UnityEngine.Random.Range(-50f,50f), v.y-100+UnityEngine.Random.Range(-50f,50f), 0 );
				instance2.transform.localScale = new Vector3( 1,1,1 );
				Destroy(instance2, 0.5f);
			}
		}
	}

	void Start () {
		// 初期化
		View = new Dictionary<string, GameObject>(); 

		// Two children with the same name would make Add throw, so child names must be unique.
		foreach ( Transform child in this.transform ) {
			View.Add( child.gameObject.name, child.gameObject );
			child.gameObject.SetActive( false );
		}
		View[ "MainView" ].SetActive( true );
		Img_Enemy = transform.FindDeep( "Img_Enemy" );
		Effect_Tishibuki = transform.FindDeep( "Effect_Tishibuki" );
		Effect_Tap = transform.FindDeep( "Effect_Tap" );
	}

	void OnOpenView( GameObject sender, string param ) {
		// The snapshot is taken before any view is hidden, so it holds the state the player came
		// from.
		oldView = new Dictionary<string, bool>(); 
		// 他のウィンドウを閉じる
		foreach ( string key in View.Keys ) {
			oldView.Add( key, View[ key ].activeSelf ); 
			if( key != "MainView" ) {
				View[ key ].SetActive( false );
			}
		}

		// Stays 5 unless a footer case reads trans_interstitial_cnt.
		var interstitialMax = 5;

		switch( param ) {
			case "IABView":
				View[ "MainView" ].SetActive( true );
				View[ "ItemView" ].SetActive( true );
				View[ "IABView" ].SetActive( true );
				SoundManager.instance.Play( "se/ok.mp3" );
			break;
			case "ShopShareView":
				View[ "MainView" ].SetActive( true );
				View[ "ItemView" ].SetActive( true );
				View[ "ShopShareView" ].SetActive( true );
				SoundManager.instance.Play( "se/ok.mp3" );
			break;
			case "ShopReviewView":
				View[ "MainView" ].SetActive( true );
				View[ "ItemView" ].SetActive( true );
				View[ "ReviewView" ].SetActive( true );
				SoundManager.instance.Play( "se/ok.mp3" );
			break;
			case "BoostView":
				View[ "MainView" ].SetActive( true );
				View[ "ItemView" ].SetActive( true );
				View[ "BoostView" ].SetActive( true );
				SoundManager.instance.Play( "se/ok.mp3" );
			break;
			case "FreeView":
				View[ "MainView" ].SetActive( true );
				View[ "ItemView" ].SetActive( true );
				View[ "FreeView" ].SetActive( true );
				SoundManager.instance.Play( "se/ok.mp3" );
			break;
			case "MainView":
				View[ "MainView" ].SetActive( true );
				SoundManager.instance.Play( "se/ok.mp3" );
			break;
			case "PartyView":
				// If the server value is missing or not a number, the default of 5 stays.
				if( !int.TryParse( Server.GetBind( "trans_interstitial_cnt", 0 ), out interstitialMax ) ) {
					interstitialMax = 5;
				}
				// The check runs before the increment, so with a max of 5 the first ad comes on
				// the 6th footer open; after the reset and increment to 1, it comes again every
				// 5th open.
				if( adCounterOnFooterButton >= interstitialMax ) {
					if( AdManager.ins != null ) {
						AdManager.ins.ShowInterstitial( "trans_inter", null );
					}
					adCounterOnFooterButton = 0;
				}
				View[ "MainView" ].SetActive( true );
				View[ "PartyView" ].SetActive( true );

				// Setting 1 marks the first visit; OnBackView later moves it to 2 and, for this
				// view, shows arrow 3.
				if( PlayerPrefs.HasKey( "tutorial_first_partyview" ) == false || PlayerPrefs.GetInt("tutorial_first_partyview") < 1 ) {
					PlayerPrefs.SetInt( "tutorial_first_partyview", 1 );
					// Sent to this same object, so it is handled by this class's OnTutorialView
					// branch.
					ExecuteEvents.Execute<IRecieverMessage>(transform.gameObject,null,(recieveTarget,y) => { recieveTarget.OnRecieve( "OnTutorialView", this.gameObject, "3" ); });
				}

				adCounterOnFooterButton++;
				SoundManager.instance.Play( "se/ok.mp3" );
				break;
			case "ItemView":
				if( !int.TryParse( Server.GetBind( "trans_interstitial_cnt", 0 ), out interstitialMax ) ) {
					interstitialMax = 5;
				}
				if( adCounterOnFooterButton >= interstitialMax ) {
					if( AdManager.ins != null ) {
						AdManager.ins.ShowInterstitial( "trans_inter", null );
					}
					adCounterOnFooterButton = 0;
				}
				View[ "MainView" ].SetActive( true );
				View[ "ItemView" ].SetActive( true );

				if( PlayerPrefs.HasKey( "tutorial_first_shopview" ) == false || PlayerPrefs.GetInt("tutorial_first_shopview") < 1 ) {
					PlayerPrefs.SetInt( "tutorial_first_shopview", 1 );
					ExecuteEvents.Execute<IRecieverMessage>(transform.gameObject,null,(recieveTarget,y) => { recieveTarget.OnRecieve( "OnTutorialView", this.gameObject, "4" ); });
				}

				adCounterOnFooterButton++;
				SoundManager.instance.Play( "se/ok.mp3" );
				break;
			case "StatusView":
				if( !int.TryParse( Server.GetBind( "trans_interstitial_cnt", 0 ), out interstitialMax ) ) {
					interstitialMax = 5;
				}
				if( adCounterOnFooterButton >= interstitialMax ) {
					if( AdManager.ins != null ) {
						AdManager.ins.ShowInterstitial( "trans_inter", null );
					}
					adCounterOnFooterButton = 0;
				}
				View[ "MainView" ].SetActive( true );
				View[ "StatusView" ].SetActive( true );

				if( PlayerPrefs.HasKey( "tutorial_first_statusview" ) == false || PlayerPrefs.GetInt("tutorial_first_statusview") < 1 ) {
					PlayerPrefs.SetInt( "tutorial_first_statusview", 1 );
					ExecuteEvents.Execute<IRecieverMessage>(transform.gameObject,null,(recieveTarget,y) => { recieveTarget.OnRecieve( "OnTutorialView", this.gameObject, "5" ); });
				}

				adCounterOnFooterButton++;
				SoundManager.instance.Play( "se/ok.mp3" );
				break;
			case "CharaView":
				View[ "MainView" ].SetActive( true );
				// The sender's parent name must contain an underscore, or nameParts[1] throws. A
				// number that won't parse leaves j at 0.
				string[] nameParts = sender.transform.parent.name.Split('_');
				int j = 0;
				int.TryParse( nameParts[1], out j );

				// キャラ表示画面へ遷移
				int evo = App.JudgeCharaEvo( j );
				SystemManager.instance.bind[ "selectNum" ] = j + 1;
				SystemManager.instance.bind[ "charaEvo" ] = evo;

				View[ "PartyView" ].SetActive( true );
				View[ "CharaView" ].SetActive( true );
				SoundManager.instance.Play( "se/ok.mp3" );
				break;
			case "ShareView":

				// On the first visit only the tutorial opens; the screenshot and ShareView then
				// come from OnBackView's share branch.
				if( PlayerPrefs.HasKey( "tutorial_first_shareview" ) == false || PlayerPrefs.GetInt("tutorial_first_shareview") < 1 ) {
					PlayerPrefs.SetInt( "tutorial_first_shareview", 1 );
					ExecuteEvents.Execute<IRecieverMessage>(transform.gameObject,null,(recieveTarget,y) => { recieveTarget.OnRecieve( "OnTutorialView", this.gameObject, "6" ); });
				} else {
					// Imgフォルダがなかったら作る
					if( !System.IO.Directory.Exists( Application.persistentDataPath+"/Img" ) ) {
						System.IO.Directory.CreateDirectory( Application.persistentDataPath+"/Img" );
					}
					// 画像ファイルを削除する
					System.IO.File.Delete( Application.persistentDataPath + "/" + temporaryScreenshotFilename );

					View[ "MainView" ].SetActive( true );
					// ShareView is activated only in the capture callback, once the screenshot has
					// been taken.
					ScreenShotCamera.instance.ScreenShot( ( res ) => {
						View[ "ShareView" ].SetActive( true );
					} );
				}
				SoundManager.instance.Play( "se/ok.mp3" );
				break;
		}
	}

	void OnBackView() {
		// Each back press moves at most one tutorial step: progress below 2 becomes 2 and shows
		// arrow 1, then below 4 becomes 4 and shows arrow 2, and after that each first-visit flag
		// still at 1 is set to 2.
		if( PlayerPrefs.HasKey( "tutorial_progress" ) == false || PlayerPrefs.GetInt("tutorial_progress") < 2 ) {
			PlayerPrefs.SetInt( "tutorial_progress", 2 );
			ExecuteEvents.Execute<IRecieverMessage>(transform.gameObject,null,(recieveTarget,y) => { recieveTarget.OnRecieve( "OnTutorialArrowView", this.gameObject, "1" ); });
			View[ "TutorialView" ].SetActive( false );
		} else if( PlayerPrefs.HasKey( "tutorial_progress" ) == false || PlayerPrefs.GetInt("tutorial_progress") < 4 ) {
			PlayerPrefs.SetInt( "tutorial_progress", 4 );
			ExecuteEvents.Execute<IRecieverMessage>(transform.gameObject,null,(recieveTarget,y) => { recieveTarget.OnRecieve( "OnTutorialArrowView", this.gameObject, "2" ); });
			View[ "TutorialView" ].SetActive( false );
		} else if( PlayerPrefs.HasKey( "tutorial_first_partyview" ) == true && PlayerPrefs.GetInt("tutorial_first_partyview") == 1 ) {
			PlayerPrefs.SetInt( "tutorial_first_partyview", 2 );
			ExecuteEvents.Execute<IRecieverMessage>(transform.gameObject,null,(recieveTarget,y) => { recieveTarget.OnRecieve( "OnTutorialArrowView", this.gameObject, "3" ); });
			View[ "TutorialView" ].SetActive( false );
		} else if( PlayerPrefs.HasKey( "tutorial_first_shopview" ) == true && PlayerPrefs.GetInt("tutorial_first_shopview") == 1 ) {
			PlayerPrefs.SetInt( "tutorial_first_shopview", 2 );
			View[ "TutorialView" ].SetActive( false );
		} else if( PlayerPrefs.HasKey( "tutorial_first_statusview" ) == true && PlayerPrefs.GetInt("tutorial_first_statusview") == 1 ) {
			PlayerPrefs.SetInt( "tutorial_first_statusview", 2 );
			View[ "TutorialView" ].SetActive( false );
		} else if( PlayerPrefs.HasKey( "tutorial_first_shareview" ) == true && PlayerPrefs.GetInt("tutorial_first_shareview") == 1 ) {
			PlayerPrefs.SetInt( "tutorial_first_shareview", 2 );
			View[ "TutorialView" ].SetActive( false );
			// Imgフォルダがなかったら作る
			if( !System.IO.Directory.Exists( Application.persistentDataPath+"/Img" ) ) {
				System.IO.Directory.CreateDirectory( Application.persistentDataPath+"/Img" );
			}
			// 画像ファイルを削除する
			System.IO.File.Delete( Application.persistentDataPath + "/" + temporaryScreenshotFilename );

			View[ "MainView" ].SetActive( true );
			ScreenShotCamera.instance.ScreenShot( ( res ) => {
				View[ "ShareView" ].SetActive( true );
			} );
		} else {
			// 他のウィンドウを閉じる
			foreach ( string key in View.Keys ) {
				if( key != "MainView" ) {
					View[ key ].SetActive( false );
				}
			}
			if( oldView != null ) {
				foreach ( string key in oldView.Keys ) {
					if( oldView[ key ] ) {
						View[ key ].SetActive( true );
					}
				}
			}
		}
	}
}
