// Does the part of the Unity host: builds the objects the scene would hold, runs the frames, turns
// each typed line "TARGET FUNC SENDER [PARAM]" into a click and prints what the screen shows.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SylaRiaFramework;

public static class Host {
	/// <summary>
	/// Run after each typed line and once after the main screen opens; at the stub's 1/30 s a
	/// frame, 10 frames advance about 0.33 s, so a 0.5 s damage number made during a line still
	/// prints after that line and is gone after the next.
	/// </summary>
	public const int FramesPerLine = 10;
	// The download URL setting: data/ beside this program.
	public static string DataUrl = new System.Uri( System.IO.Path.Combine( System.AppContext.BaseDirectory, "data" ) + "/" ).AbsoluteUri;
	public static GameObject LoadingScreen, MainScreen;

	public static void Build () {
		// Empties the stub's object, behaviour, coroutine and destroy lists first, so a second
		// Build starts from an empty scene.
		EngineLoop.Clear();
		GameObject manager = new GameObject( "Manager" );
		manager.AddComponent<SystemManager>();
		manager.AddComponent<SoundManager>();
		manager.AddComponent<ScreenShotCamera>();
		manager.AddComponent<ZipDownloader>().url = DataUrl;
		manager.AddComponent<DownloadManager>();
		// Each AddComponent runs Awake at once, so every manager's static instance is set here,
		// while StartController's Start coroutine only begins on the first EngineLoop.Frame, after
		// the url and both screens below are in place.
		StartController start = manager.AddComponent<StartController>();

		LoadingScreen = start.LoadingScreen = new GameObject( "LoadingView" );
		Labels( LoadingScreen, "Text_Mes", "Text_Progress" );
		for( int i = 1; i <= 9; i++ ) {
			Node( LoadingScreen, "Img_Heart_" + i ).AddComponent<Image>();
		}
		// Added after its children, so they already exist when its Awake and OnEnable run.
		LoadingScreen.AddComponent<LoadingView>();

		MainScreen = start.MainScreen = new GameObject( "MainController" );
		// Switched off before any component goes under it, so MainController and the views below
		// get no OnEnable and no Start until StartController switches this object on.
		MainScreen.SetActive( false );
		MainScreen.AddComponent<MainController>();

		GameObject view = Node( MainScreen, "MainView" );
		GameObject enemy = Node( view, "Img_Enemy" );
		enemy.AddComponent<Image>();
		// One UtilAnimation per name on the same object, so a "change,NAME" command finds the next
		// one with GetComponents.
		foreach( string anim in new[]{ "Normal", "Damage", "Destroy" } ) {
			enemy.AddComponent<UtilAnimation>().animName = anim;
		}
		Node( view, "Bt_Bg" );
		Labels( view, "Text_Stage", "Text_Floor", "Text_Coin", "Text_TapDamage", "Text_Dps", "Text_HP" );
		Node( view, "Img_Gage" ).AddComponent<Image>();
		Labels( Node( view, "Root_5" ), "Text_Timer" );
		Node( view, "Effect_Tishibuki" );
		Node( view, "Effect_Tap" );
		Node( view, "DamageDisp" ).AddComponent<DamageDisp>();
		view.AddComponent<MainView>();

		foreach( string name in new[]{ "ItemView", "ShopShareView", "ReviewView", "BoostView", "StatusView", "ShareView" } ) {
			Node( MainScreen, name );
		}

		GameObject iab = Node( MainScreen, "IABView" );
		Labels( iab, "Text_Title" );
		IABView iabView = iab.AddComponent<IABView>();
		iabView.Buy1 = Button( iab, "Bt_Buy_1" );
		iabView.Buy2 = Button( iab, "Bt_Buy_2" );
		iabView.Buy3 = Button( iab, "Bt_Buy_3" );

		GameObject free = Node( MainScreen, "FreeView" );
		Labels( free, "Text_Title" );
		FreeView freeView = free.AddComponent<FreeView>();
		freeView.Free1 = Button( free, "Bt_Free_1" );
		freeView.Free2 = Button( free, "Bt_Free_2" );
		freeView.Free3 = Button( free, "Bt_Free_3" );
		freeView.Free4 = Button( free, "Bt_Free_4" );

		GameObject party = Node( MainScreen, "PartyView" );
		for( int j = 0; j < 4; j++ ) {
			Node( Node( party, "Chara_" + j ), "Bt_Chara_" + j );
		}

		GameObject chara = Node( MainScreen, "CharaView" );
		chara.SetActive( false );
		GameObject image = Node( chara, "Img_Chara" );
		image.AddComponent<Image>();
		image.AddComponent<ImageSetterAfterLoading>();
		Labels( chara, "Text_Title", "Text_Detail", "Text_Param" );
		chara.AddComponent<CharaPopupView>();

		Labels( Node( MainScreen, "TutorialView" ), "Text_Title" );
		GameObject arrows = Node( MainScreen, "TutorialArrowView" );
		for( int i = 1; i <= 3; i++ ) {
			Node( arrows, "Img_Arrow_" + i ).AddComponent<Image>();
		}
	}

	static GameObject Node ( GameObject parent, string name ) {
		GameObject node = new GameObject( name );
		node.transform.SetParent( parent.transform );
		return node;
	}

	static void Labels ( GameObject parent, params string[] names ) {
		foreach( string name in names ) {
			Node( parent, name ).AddComponent<Text>();
		}
	}

	static GameObject Button ( GameObject parent, string name ) {
		GameObject button = Node( parent, name );
		Labels( button, "Text" );
		return button;
	}

	// Runs the loading screen frame by frame until the main screen opens.
	public static void Start () {
		// Runs frames until StartController has downloaded and loaded everything and switched
		// MainScreen on.
		while( !MainScreen.activeSelf ) {
			EngineLoop.Frame();
			if( LoadingScreen.activeSelf ) System.Console.WriteLine( Label( LoadingScreen, "Text_Mes" ) + " " + Label( LoadingScreen, "Text_Progress" )
				+ " hearts:" + Hearts() );
		}
		// StartController waits one frame after opening the main screen before sending
		// OnUpdateEnemy, so these frames let that message land before the first printout.
		Frames();
		System.Console.WriteLine( Screen() );
	}

	public static int Hearts () {
		// Counts only enabled heart Images on active objects, since FindObjectsOfType skips
		// inactive ones by default.
		return Object.FindObjectsOfType<Image>().Count( i => i.name.StartsWith( "Img_Heart" ) && i.enabled );
	}

	public static string Label ( GameObject parent, string name ) {
		// FindDeep also searches inactive children; a missing name gives null and the GetComponent
		// call then throws.
		return parent.FindDeep( name ).GetComponent<Text>().text;
	}

	// A button's click: OnRecieve( FUNC, SENDER, PARAM ) on the active object TARGET.
	public static void Click ( string line ) {
		// At most four parts, so PARAM keeps its spaces: "T F S x y" gives T, F, S and "x y".
		string[] words = line.Split( new[]{ ' ' }, 4, System.StringSplitOptions.RemoveEmptyEntries );
		if( words.Length < 3 ) {
			Debug.Log( "Type: TARGET FUNC SENDER [PARAM]" );
			return;
		}
		GameObject target = GameObject.Find( words[0] );
		// If no object has the sender's name, a new one is made and stays in the scene, even when
		// the target is not found.
		GameObject sender = Object.FindObjectsOfType<GameObject>( true ).FirstOrDefault( o => o.name == words[2] ) ?? new GameObject( words[2] );
		if( target == null ) {
			Debug.Log( "No active object " + words[0] );
		} else {
			// Every active, enabled IRecieverMessage component on the target gets the call; a
			// target without one ignores the line silently.
			ExecuteEvents.Execute<IRecieverMessage>( target, null, ( recieveTarget, y ) => { recieveTarget.OnRecieve( words[1], sender, words.Length > 3 ? words[3] : "" ); } );
		}
		Frames();
	}

	public static void Frames () {
		for( int i = 0; i < FramesPerLine; i++ ) {
			EngineLoop.Frame();
		}
	}

	public static string[] Screens () {
		return MainScreen.transform.Cast<Transform>().Where( t => t.gameObject.activeSelf ).Select( t => t.name ).ToArray();
	}

	// The open screens, each active Text and shown image, and the effects on screen.
	public static string Screen () {
		string screen = "[" + string.Join( " ", Screens() ) + "]";
		foreach( Text text in Object.FindObjectsOfType<Text>() ) {
			// Each label is prefixed with its parent's name, since several are called Text_Title;
			// Environment.NewLine becomes a space so each label prints on one line.
			screen += "\n  " + text.transform.parent.name + "/" + text.name + ": " + ( text.text ?? "" ).Replace( System.Environment.NewLine, " " );
		}
		foreach( Image image in Object.FindObjectsOfType<Image>().Where( i => i.sprite != null ) ) {
			screen += "\n  " + image.name + ": " + image.sprite.name;
		}
		// Effects are matched by name: the stub's Resources.Load and Instantiate name objects
		// after the resource path, so copies of resources under Prefab/ keep that prefix.
		foreach( GameObject effect in Object.FindObjectsOfType<GameObject>().Where( o => o.name.StartsWith( "Prefab/" ) ) ) {
			screen += "\n  effect: " + effect.name;
		}
		return screen;
	}

	static void Main () {
		Build();
		Start();
		string line;
		while( ( line = System.Console.ReadLine() ) != null ) {
			Click( line );
			System.Console.WriteLine( Screen() );
		}
	}
}
