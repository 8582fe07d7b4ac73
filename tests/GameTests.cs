/*
 * Drives the game through the Host harness as one fresh user per test. The constructor captures
 * console output, wipes saved preferences and static counters, points persistent data at a new
 * temp directory, builds the scene and runs start-up. Tests then send click lines to controllers
 * and check the screen stack, label texts, sprite names, files and the captured log, where sounds,
 * ads, billing and shares appear as lines. SetBind swaps one key of the downloaded bind.csv and
 * reloads it, and SkipTutorial marks every tutorial step as done.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using SylaRiaFramework;
using Xunit;

// The tests share static state (PlayerPrefs, App, the engine's objects), so they run one at a time.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

// Each test is a new user: the example builds the scene and runs the start, then the test clicks.
public class GameTests {
	/// <summary>
	/// Holds everything written to Console for this test. It is never cleared, so counts and
	/// matches include the start-up output.
	/// </summary>
	readonly StringWriter log = new StringWriter();
	/// <summary>
	/// Log lines and multi-line labels end with the platform newline, so expected strings append
	/// this rather than a literal "\n".
	/// </summary>
	static readonly string NL = System.Environment.NewLine;

	public GameTests () {
		// Redirecting before Restart is required, or the loading lines written during Host.Start
		// would be missed by the loading test.
		System.Console.SetOut( log );
		Restart();
	}

	/// <summary>
	/// The order matters: preferences, counters and the data path are reset before Build and Start,
	/// so start-up sees a new user and downloads into an empty directory. It can also be called
	/// mid-test to start over.
	/// </summary>
	static void Restart () {
		PlayerPrefs.DeleteAll();
		foreach( string counter in new[]{ "adCounterOnFooterButton", "tapInterstitialCnt" } ) {
			// These private static counters survive across tests. Without a reset, the footer and
			// tap interstitial counts would start mid-interval. If a name no longer matches,
			// GetField returns null and SetValue throws a NullReferenceException.
			typeof( MainController ).GetField( counter, BindingFlags.NonPublic | BindingFlags.Static ).SetValue( null, 0 );
		}
		App.isClearAnim = false;
		App.prod = 0;
		// One test sets this to false on the shared static instance, so it is set back here.
		AD_NoahManager.instance.isOpenWall = true;
		// A random directory per run keeps bind.csv and the downloaded images of earlier tests
		// from being reused.
		Application.persistentDataPath = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
		Host.Build();
		Host.Start();
	}

	static void Click ( string line ) { Host.Click( line ); }
	static string Text ( string view, string name ) { return Host.Label( Host.MainScreen.FindDeep( view ), name ); }
	static bool Active ( string name ) { return Host.MainScreen.FindDeep( name ).activeSelf; }
	/// <summary>
	/// Splitting on the part gives one more piece than there are occurrences, e.g. "a,b,c" split on
	/// "," gives 3 pieces, so 2.
	/// </summary>
	static int Count ( string text, string part ) { return text.Split( part ).Length - 1; }

	// The server's answer changes: bind.csv as downloaded, one key replaced.
	static void SetBind ( string key, string value ) {
		string file = Application.persistentDataPath + "/bind.csv";
		// Drops every line that starts with the key and a comma, then appends the new pair. A key
		// that was absent is simply added.
		File.WriteAllLines( file, File.ReadAllLines( file ).Where( l => !l.StartsWith( key + "," ) ).Append( key + "," + value ) );
		// The rewritten file only takes effect once the server data is read again.
		Server.Load();
	}

	static void SkipTutorial () {
		// The value 4 is what two closes of the start messages reach, and 2 is a view's value
		// after its first message is closed (see BackViewStepsTheTutorialInOrder).
		PlayerPrefs.SetInt( "tutorial_progress", 4 );
		foreach( string view in new[]{ "partyview", "shopview", "statusview", "shareview" } ) {
			PlayerPrefs.SetInt( "tutorial_first_" + view, 2 );
		}
	}

	[Fact]
	public void StartLoadsTheDataAndOpensTheMainScreenWithTheFirstTutorialMessage () {
		Assert.False( Host.LoadingScreen.activeSelf );
		Assert.Equal( new[]{ "MainView", "TutorialView" }, Host.Screens() );
		Assert.Equal( "ようこそ!敵をタップして対局しよう。", Text( "TutorialView", "Text_Title" ) );
		// Start-up downloads ten character popup images.
		Assert.Equal( 10, Directory.GetFiles( Application.persistentDataPath + "/chara_popup" ).Length );
	}

	[Fact]
	public void LoadingViewCountsFilesThenImagesAndLightsTheHearts () {
		string loading = log.ToString();
		Assert.Contains( " 1/14 hearts:3" + NL, loading );
		Assert.Contains( "データをダウンロード中です 5/14 hearts:1" + NL, loading );
		Assert.Contains( "データをダウンロード中です 14/14 hearts:9" + NL, loading );

		// Nothing counted yet: each branch shows 1/1 and the first heart.
		Host.Build();
		// Disabling the controller keeps its own loading from counting anything. EngineLoop.Frame
		// then runs one update for each branch, files and asset bundle.
		StartController.instance.enabled = false;
		foreach( bool assets in new[]{ false, true } ) {
			StartController.instance.isLoadingAssetBundle = assets;
			EngineLoop.Frame();
			Assert.Equal( "1/1", Host.Label( Host.LoadingScreen, "Text_Progress" ) );
			Assert.Equal( 1, Host.Hearts() );
		}
	}

	[Fact]
	public void MainViewShowsTheStageScoreTapPowerDpsAndEnemyHp () {
		Assert.Equal( "Stage 1", Text( "MainView", "Text_Stage" ) );
		// Stage 1 has no match counter; from Stage 2 it reads like "1/10番勝負".
		Assert.Equal( "", Text( "MainView", "Text_Floor" ) );
		Assert.Equal( "棋力(SCORE):" + NL + "0", Text( "MainView", "Text_Coin" ) );
		Assert.Equal( "一手力(TAP):" + NL + "1", Text( "MainView", "Text_TapDamage" ) );
		Assert.Equal( "戦術力(DPS):" + NL + "77", Text( "MainView", "Text_Dps" ) );
		Assert.Equal( "0/5", Text( "MainView", "Text_HP" ) );
		Assert.False( Active( "Root_5" ) );
	}

	[Fact]
	public void EnemyShowsItsDamageFrameAfterATapThenGoesBackToNormal () {
		Image enemy = Host.MainScreen.FindDeep( "Img_Enemy" ).GetComponent<Image>();
		Assert.Equal( "1chara1_1_1", enemy.sprite.name );
		Click( "MainController OnTapDamage Img_Enemy" );
		// A tap swaps in the damage frame "_2_". Host.Frames lets the timed switch back to the
		// normal frame run.
		Assert.Equal( "1chara1_2_1", enemy.sprite.name );
		Host.Frames();
		Assert.Equal( "1chara1_1_1", enemy.sprite.name );
	}

	[Fact]
	public void TapsLowerTheEnemyHpRaiseTheScoreAndStopOnceItIsBeaten () {
		Click( "MainController OnTapDamage Img_Enemy" );
		Assert.Equal( "1/5", Text( "MainView", "Text_HP" ) );
		Assert.Equal( "棋力(SCORE):" + NL + "1", Text( "MainView", "Text_Coin" ) );
		Assert.Equal( "+1", Text( "DamageDisp", "Text_Damage" ) );
		// After one tap, exactly two objects whose names start with "Prefab/" exist.
		Assert.Equal( 2, Object.FindObjectsOfType<GameObject>().Count( o => o.name.StartsWith( "Prefab/" ) ) );
		// There are six taps in all against 5 max HP. The sixth does nothing: HP stays 5/5, score
		// 5 and the touch sound is logged five times.
		for( int i = 0; i < 5; i++ ) {
			Click( "MainController OnTapDamage Img_Enemy" );
		}
		Assert.Equal( "5/5", Text( "MainView", "Text_HP" ) );
		Assert.Equal( 5, App.prod );
		Assert.Equal( 5, Count( log.ToString(), "Sound: se/touch.mp3" ) );
	}

	[Fact]
	public void StageMovesReloadTheEnemyAndResetTheBossTimer () {
		// Set below 30 so the reset on a stage move is visible.
		App.friendHP = 3;
		Click( "MainController OnNextStage Bt_Next" );
		Assert.Equal( "Stage 2", Text( "MainView", "Text_Stage" ) );
		Assert.Equal( "1/10番勝負", Text( "MainView", "Text_Floor" ) );
		Assert.Equal( "0/10", Text( "MainView", "Text_HP" ) );
		Assert.Equal( 30, App.friendHP );
		Click( "MainController OnBackStage Bt_Back" );
		Assert.Equal( "Stage 1", Text( "MainView", "Text_Stage" ) );
		Assert.Equal( "0/5", Text( "MainView", "Text_HP" ) );
	}

	[Fact]
	public void StageMovesStepAWholeBlockOfMatchesAndLoadTheRowOfTheFloor () {
		// From floor 25, next lands on 31 and back on 11. Each move is a whole block of ten, to
		// the first match of the next or previous block.
		App.floor = 25;
		Click( "MainController OnNextStage Bt_Next" );
		Assert.Equal( 31, App.floor );
		App.floor = 25;
		Click( "MainController OnBackStage Bt_Back" );
		Assert.Equal( 11, App.floor );

		// The 10th match is the boss (timer shown), the 8th enemy 9.
		App.floor = 20;
		App.loopcnt = 1;
		App.LoadFloorData();
		// Floor 20 with loopcnt 1 gives enemy 10, evolution 1 and 10000 max HP. After frames, the
		// boss timer label reads 30.0 Sec.
		Assert.Equal( new double[]{ 10, 1, 10000 }, new double[]{ App.enemyID, App.enemyEvo, App.EnemyMAXHP } );
		Host.Frames();
		Assert.Equal( "30.0 Sec", Text( "Root_5", "Text_Timer" ) );
		App.floor = 18;
		App.LoadFloorData();
		Assert.Equal( 9, App.enemyID );
	}

	[Fact]
	public void ScreensOpenOnlyAfterTheFirstTutorialMessageIsClosed () {
		// While the first tutorial message is open, opening a view is refused with the cancel
		// sound and the stack is unchanged.
		Click( "MainController OnOpenView Bt_Shop IABView" );
		Assert.Equal( new[]{ "MainView", "TutorialView" }, Host.Screens() );
		Assert.Contains( "Sound: se/cancel.mp3", log.ToString() );
		Click( "MainController OnBackView Bt_Close" );
		Click( "MainController OnOpenView Bt_Shop IABView" );
		// The shop opens as ItemView with IABView on top.
		Assert.Equal( new[]{ "MainView", "ItemView", "IABView" }, Host.Screens() );
		// An unknown view name leaves only MainView on the stack.
		Click( "MainController OnOpenView Bt_X NoSuchView" );
		Assert.Equal( new[]{ "MainView" }, Host.Screens() );
	}

	[Fact]
	public void BackViewBringsBackTheScreensThatWereOpen () {
		SkipTutorial();
		Click( "MainController OnOpenView Bt_Party PartyView" );
		Click( "MainController OnOpenView Bt_Chara_2 CharaView" );
		Assert.Equal( new[]{ "MainView", "PartyView", "CharaView" }, Host.Screens() );
		// Closing pops only the top screen.
		Click( "MainController OnBackView Bt_Close" );
		Assert.Equal( new[]{ "MainView", "PartyView" }, Host.Screens() );
	}

	[Fact]
	public void BackViewStepsTheTutorialInOrder () {
		// Each close of a start message steps progress, to 2 and then 4, and shows arrow 1 and
		// then arrow 2.
		Click( "MainController OnBackView Bt_Close" );
		Assert.Equal( 2, PlayerPrefs.GetInt( "tutorial_progress" ) );
		Assert.True( Active( "Img_Arrow_1" ) );
		Click( "MainController OnBackView Bt_Close" );
		Assert.Equal( 4, PlayerPrefs.GetInt( "tutorial_progress" ) );
		Assert.True( Active( "Img_Arrow_2" ) );
		// Setting a flag to 1 marks that view's message as pending. The closes below move them to
		// 2 one at a time, in the listed order.
		foreach( string view in new[]{ "partyview", "shopview", "statusview", "shareview" } ) {
			PlayerPrefs.SetInt( "tutorial_first_" + view, 1 );
		}
		foreach( string view in new[]{ "partyview", "shopview", "statusview", "shareview" } ) {
			Click( "MainController OnBackView Bt_Close" );
			Assert.Equal( 2, PlayerPrefs.GetInt( "tutorial_first_" + view ) );
		}
		// After the last, shareview, a screenshot is written and ShareView is open.
		Assert.True( File.Exists( Application.persistentDataPath + "/Img/src.png" ) );
		Assert.True( Active( "ShareView" ) );
	}

	[Fact]
	public void FooterSwitchesShowAnInterstitialOnTheSixthThenEveryFifthAndTapsEveryNth () {
		SkipTutorial();
		string[] footer = { "PartyView", "ItemView", "StatusView" };
		for( int i = 1; i <= 11; i++ ) {
			// With i % 3 each click picks a different view than the last, e.g. i=1 ItemView, i=2
			// StatusView, so every click is a switch. Ads: 0 for clicks 1–5, 1 for 6–10 and 2 at
			// 11.
			Click( "MainController OnOpenView Bt_Footer " + footer[ i % 3 ] );
			Assert.Equal( i >= 11 ? 2 : i >= 6 ? 1 : 0, Count( log.ToString(), "Ad: interstitial trans_inter" ) );
		}
		SetBind( "tap_interstitial_cnt", "2" );
		for( int i = 1; i <= 4; i++ ) {
			Click( "MainController OnTapDamage Img_Enemy" );
			// With an interval of 2, taps 1..4 give i/2 = 0, 1, 1, 2 ads.
			Assert.Equal( i / 2, Count( log.ToString(), "Ad: interstitial tap_inter" ) );
		}
		// Values that can't be read keep the interval at 5: no ad on the next switch or tap.
		SetBind( "trans_interstitial_cnt", "" );
		SetBind( "tap_interstitial_cnt", "" );
		Click( "MainController OnOpenView Bt_Footer PartyView" );
		Click( "MainController OnTapDamage Img_Enemy" );
		Assert.Equal( 2, Count( log.ToString(), "Ad: interstitial trans_inter" ) );
		Assert.Equal( 2, Count( log.ToString(), "Ad: interstitial tap_inter" ) );
	}

	[Fact]
	public void FirstVisitsOfPartyItemAndStatusShowTheirTutorialMessageOnce () {
		// Restart deleted every first-visit flag, so each footer view still has its message
		// pending.
		PlayerPrefs.SetInt( "tutorial_progress", 4 );
		string[] views = { "PartyView", "ItemView", "StatusView" };
		for( int i = 0; i < 3; i++ ) {
			Click( "MainController OnOpenView Bt_Footer " + views[i] );
			Assert.True( Active( "TutorialView" ) );
			// Party, Item and Status show tutorial_mes_3, 4 and 5. A second Party visit shows
			// none.
			Assert.Equal( App.GetLang( "tutorial_mes_" + ( i + 3 ) ), Text( "TutorialView", "Text_Title" ) );
		}
		Click( "MainController OnOpenView Bt_Footer PartyView" );
		Assert.False( Active( "TutorialView" ) );
	}

	[Fact]
	public void TutorialMessageAndArrowsShowAndTheArrowIsRemoved () {
		// Message 5 opens without the arrow view.
		Click( "MainController OnTutorialView Bt_X 5" );
		Assert.Equal( "ここで成績を確かめよう。", Text( "TutorialView", "Text_Title" ) );
		Assert.False( Active( "TutorialArrowView" ) );
		Click( "MainController OnTutorialArrowView Bt_X 2" );
		// Only arrow 2 is active, and the message view is hidden.
		Assert.Equal( new[]{ false, true, false }, new[]{ 1, 2, 3 }.Select( i => Active( "Img_Arrow_" + i ) ) );
		Assert.False( Active( "TutorialView" ) );
		Click( "MainController OnTutorialArrowViewClose Bt_X Img_Arrow_2" );
		// Closing an arrow destroys it rather than hiding it, so FindDeep returns null.
		Assert.Null( Host.MainScreen.FindDeep( "Img_Arrow_2" ) );
	}

	[Fact]
	public void ShareViewTakesANewScreenshotThenOpens () {
		SkipTutorial();
		string shot = Application.persistentDataPath + "/Img/src.png";
		Directory.CreateDirectory( Path.GetDirectoryName( shot ) );
		// Known contents let the test detect that the screenshot was taken again on opening.
		File.WriteAllText( shot, "old" );
		Click( "MainController OnOpenView Bt_Share ShareView" );
		Assert.NotEqual( "old", File.ReadAllText( shot ) );
		Assert.Equal( new[]{ "MainView", "ShareView" }, Host.Screens() );
	}

	[Fact]
	public void FreeViewListsTheWallOffersAndOpensTheOneClicked () {
		SkipTutorial();
		SetBind( "wall_order", "" );
		Click( "MainController OnOpenView Bt_Free FreeView" );
		Assert.Equal( "無料で棋力をもらおう", Text( "FreeView", "Text_Title" ) );
		// An empty order shows no free buttons.
		Assert.DoesNotContain( true, new[]{ 1, 2, 3, 4 }.Select( i => Active( "Bt_Free_" + i ) ) );
		SetBind( "wall_order", "ca|tapjoy|noah|chartboost" );
		// A frame lets FreeView pick up the new order. Button 2 maps to the second entry, tapjoy,
		// and clicking hides any interstitial first.
		Host.Frames();
		Click( "FreeView Wall Bt_Free_2" );
		Assert.EndsWith( "Ad: interstitial hidden" + NL + "Ad: tapjoy offer wall" + NL, log.ToString() );
	}

	[Fact]
	public void FreeViewDropsNoahWhenItsWallIsClosedAndShowsOneToFourButtons () {
		SkipTutorial();
		Click( "MainController OnOpenView Bt_Free FreeView" );
		// With Noah's wall closed, noah entries are dropped before counting, e.g.
		// "ca|tapjoy|chartboost|noah" gives 3 buttons.
		AD_NoahManager.instance.isOpenWall = false;
		// A count past four leaves the buttons as they were.
		string[] orders = { "noah|ca", "ca|noah|tapjoy", "ca|tapjoy|chartboost|noah", "ca|tapjoy|noah|chartboost|ca", "ca|ca|ca|ca|ca" };
		int[] expected = { 1, 2, 3, 4, 4 };
		for( int n = 0; n < orders.Length; n++ ) {
			SetBind( "wall_order", orders[n] );
			Host.Frames();
			Assert.Equal( expected[n], new[]{ 1, 2, 3, 4 }.Count( i => Active( "Bt_Free_" + i ) ) );
		}
		SetBind( "wall_order", "ca|noah|tapjoy" );
		Host.Frames();
		// Button 2 is now tapjoy, because noah was dropped. After the click on Bt_Free, which has
		// no number, the log still ends with the tapjoy line.
		Click( "FreeView Wall Bt_Free_2" );
		Click( "FreeView Wall Bt_Free" );
		Assert.EndsWith( "Ad: tapjoy offer wall" + NL, log.ToString() );
	}

	[Fact]
	public void PurchaseButtonsAreLabelledFromTheServerAndBillingAnswersUnpaid () {
		SkipTutorial();
		Click( "MainController OnOpenView Bt_Shop IABView" );
		Assert.Equal( "アイテムを購入する", Text( "IABView", "Text_Title" ) );
		Assert.Equal( "名人セット 360円", Text( "Bt_Buy_2", "Text" ) );
		// Button 1 buys item 0. Billing reports it unpaid and grants nothing.
		Click( "IABView Wall Bt_Buy_1" );
		Assert.EndsWith( "Billing: item 0 unpaid, nothing granted" + NL, log.ToString() );
	}

	[Fact]
	public void PurchaseButtonsShowOneToThreeLabelsAndNoneForMore () {
		string[] labels = { "A", "A|B", "A|B|C", "A|B|C|D" };
		int[] expected = { 1, 2, 3, 0 };
		for( int n = 0; n < labels.Length; n++ ) {
			// Each case starts as a new user so the shop builds its buttons from this label list
			// alone. Four labels show no buttons.
			Restart();
			SkipTutorial();
			SetBind( "iab_button_name", labels[n] );
			Click( "MainController OnOpenView Bt_Shop IABView" );
			Assert.Equal( labels[n].Split( '|' ).Take( expected[n] ), new[]{ 1, 2, 3 }.Where( i => Active( "Bt_Buy_" + i ) ).Select( i => Text( "Bt_Buy_" + i, "Text" ) ) );
		}
	}

	[Fact]
	public void CharacterPopupShowsTheEvolvedCharacter () {
		SkipTutorial();
		Click( "MainController OnOpenView Bt_Party PartyView" );
		Click( "MainController OnOpenView Bt_Chara_2 CharaView" );
		// Button 2 shows the character drawn as chara_popup/3_2, at LV.25 with its DPS.
		Assert.Equal( "天才棋士 LV.25", Text( "CharaView", "Text_Title" ) );
		Assert.Equal( "幼なじみの好敵手。" + NL + "負けず嫌い。", Text( "CharaView", "Text_Detail" ) );
		Assert.Equal( "75 DPS", Text( "CharaView", "Text_Param" ) );
		Assert.Equal( "chara_popup/3_2", Host.MainScreen.FindDeep( "Img_Chara" ).GetComponent<Image>().sprite.name );
		// The player shows its tap power.
		Click( "MainController OnOpenView Bt_Chara_0 CharaView" );
		Assert.Equal( "見習い LV.1", Text( "CharaView", "Text_Title" ) );
		Assert.Equal( "1 TAP POWER", Text( "CharaView", "Text_Param" ) );
	}

	[Fact]
	public void CharacterShareAddsTheShareTextUrlAndTheCharactersImage () {
		SkipTutorial();
		Click( "MainController OnOpenView Bt_Chara_2 CharaView" );
		Click( "CharaView OnTwitter Bt_Twitter" );
		Click( "CharaView OnFacebook Bt_Facebook" );
		// Both posts carry the same share text, URL and local path of the character's downloaded
		// popup image.
		string post = " 棋力タップで名人を目指そう! https://example.com/tap " + Application.persistentDataPath + "/chara_popup/3_2.png" + NL;
		Assert.Contains( "Twitter:" + post, log.ToString() );
		Assert.Contains( "Facebook:" + post, log.ToString() );
	}

	[Fact]
	public void NumbersUseTheLargestJapaneseUnitThatFits () {
		// 9999.9 is below one 万 and shows as 9999. 123456 is 12.3456万, shown to two decimals as
		// 12.35万. 1.2e20 stays in 京, the largest unit, as 12000京.
		Assert.Equal( new[]{ "9999", "1万", "12.35万", "9999万", "1億", "1兆", "1京", "12000京" },
			new[]{ 9999.9, 1e4, 123456, 9999e4, 1e8, 1e12, 1e16, 1.2e20 }.Select( App.FormatDoubleUnit ) );
	}

	[Fact]
	public void EvolutionCountsTheLevelsReachedAndIsAtLeastOne () {
		App.charaNum[2] = 19;
		// 19 gives evolution 1 and 20 gives 2. Character 3 gives 1 at its start count, since the
		// result never drops below 1.
		Assert.Equal( 1, App.JudgeCharaEvo( 2 ) );
		App.charaNum[2] = 20;
		Assert.Equal( 2, App.JudgeCharaEvo( 2 ) );
		Assert.Equal( 1, App.JudgeCharaEvo( 3 ) );
	}

	[Fact]
	public void DamageStopsAtZeroAndOnlyATapScores () {
		// From 5 HP, a tap of 3 leaves 2 and adds 3 to the score, returning false because the
		// enemy still stands.
		Assert.False( App.AddDamage( -3, true ) );
		Assert.Equal( new double[]{ 2, 3 }, new[]{ App.enemyHP, App.prod } );
		// A non-tap hit of 10 stops HP at 0 and returns true, and the score stays 3.
		Assert.True( App.AddDamage( -10, false ) );
		Assert.Equal( new double[]{ 0, 3 }, new[]{ App.enemyHP, App.prod } );
	}
}
