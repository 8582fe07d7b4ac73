using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using SylaRiaFramework;

/// <summary>
/// The start: downloads the data, loads it, fetches the character images, then closes the loading
/// screen and opens the main screen.
/// </summary>
public class StartController : MonoBehaviour {
	public static StartController instance;
	public bool isLoadingAssetBundle;
	public int openAssetBundleCnt;
	public GameObject LoadingScreen;
	public GameObject MainScreen;

	void Awake () {
		instance = this;
	}

	IEnumerator Start () {
		yield return StartCoroutine( ZipDownloader.instance.Download() );
		Server.Load();
		App.Load();

		isLoadingAssetBundle = true;
		yield return StartCoroutine( DownloadManager.instance.Download() );
		App.LoadFloorData();

		LoadingScreen.SetActive( false );
		MainScreen.SetActive( true );
		// 画面の Start を待つ
		yield return null;

		ExecuteEvents.Execute<IRecieverMessage>( MainScreen.FindDeep( "MainView" ), null, ( recieveTarget, y ) => { recieveTarget.OnRecieve( "OnUpdateEnemy", this.gameObject, "" ); } );
		if( !PlayerPrefs.HasKey( "tutorial_progress" ) ) {
			ExecuteEvents.Execute<IRecieverMessage>( MainScreen, null, ( recieveTarget, y ) => { recieveTarget.OnRecieve( "OnTutorialView", this.gameObject, "1" ); } );
		}
	}
}
