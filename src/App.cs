using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Game state shared by the views, and the data downloaded at the start: stage.csv (a header row,
/// then one match a row), chara.csv (a header row, then one character a row) and the language table.
/// floor counts every match played, stage is the match within the current Stage, loopcnt the Stage
/// less one.
/// </summary>
public static class App {
	// ボスのタイマー (秒)
	public static double FriendMAXHP, friendHP;
	public static double enemyHP, EnemyMAXHP;
	public static int enemyID, enemyEvo;
	public static int floor, stage, loopcnt, stageMax;
	public static string[,] stagedata;
	public static double touchPower, highDamage, prod, prodSpeed, prodBoostSpeed, boostTimer;
	public static long tapCnt;
	public static bool isTouchAble = true;
	public static bool isTouchClock, isTouchAnim, isClearAnim, isCoinGetAnim, isEffectAnim, isGameOverAnim, isRetryStageAnim;
	public static List<string[]> chara;
	public static long[] charaNum;
	public static double[] charaSpeed;

	static Dictionary<string, string> lang = new Dictionary<string, string>();
	static readonly string[] units = { "京", "兆", "億", "万" };

	// ダウンロードしたデータを読む
	public static void Load () {
		string[][] rows = ReadCsv( "stage.csv" );
		stagedata = new string[ rows.Length, rows[0].Length ];
		for( int i = 0; i < rows.Length; i++ ) {
			for( int j = 0; j < rows[i].Length; j++ ) {
				stagedata[ i, j ] = rows[i][j];
			}
		}

		// 列: id,name,level,power,evo_level,cost,rarity,evo_name,detail
		chara = ReadCsv( "chara.csv" ).Skip( 1 ).ToList();
		charaNum = chara.Select( c => long.Parse( c[2] ) ).ToArray();
		charaSpeed = chara.Select( ( c, i ) => double.Parse( c[3] ) * charaNum[i] ).ToArray();
		// キャラ1はプレイヤー
		touchPower = charaSpeed[0];
		prodSpeed = charaSpeed.Skip( 1 ).Sum();

		lang = ReadCsv( "lang_" + User.languageFile + ".csv", 2 ).ToDictionary( row => row[0], row => row[1] );
		int.TryParse( Server.GetBind( "stage_max" ), out stageMax );
		floor = 1;
		stage = 1;
		loopcnt = 0;
	}

	public static string[][] ReadCsv ( string file, int columns = int.MaxValue ) {
		return File.ReadAllLines( Application.persistentDataPath + "/" + file )
			.Where( line => line != string.Empty )
			.Select( line => line.Split( new char[]{ ',' }, columns ) ).ToArray();
	}

	// 今の floor の敵
	public static void LoadFloorData () {
		int row = ( floor - 1 ) % ( stagedata.GetLength( 0 ) - 1 ) + 1;
		enemyID = int.Parse( stagedata[ row, 1 ] );
		enemyEvo = int.Parse( stagedata[ row, 2 ] );
		EnemyMAXHP = double.Parse( stagedata[ row, 3 ] ) * ( loopcnt + 1 );
		enemyHP = EnemyMAXHP;
	}

	// value はダメージなら負。倒したら true
	public static bool AddDamage ( double value, bool isTouch ) {
		double before = enemyHP;
		enemyHP = System.Math.Max( enemyHP + value, 0 );
		if( isTouch ) {
			prod += before - enemyHP;
		}
		return enemyHP <= 0;
	}

	// 123456 -> "12.35万"
	public static string FormatDoubleUnit ( double value ) {
		for( int i = 0; i < units.Length; i++ ) {
			double unit = System.Math.Pow( 10, 16 - 4 * i );
			if( value >= unit ) {
				return ( value / unit ).ToString( "0.##" ) + units[i];
			}
		}
		return System.Math.Floor( value ).ToString();
	}

	public static string GetLang ( string key ) {
		string text;
		return lang.TryGetValue( key, out text ) ? text : string.Empty;
	}

	public static string Rep ( string text ) {
		return text.Replace( "\\n", System.Environment.NewLine );
	}

	// 進化段階 (1から): 到達した進化レベルの数
	public static int JudgeCharaEvo ( int index ) {
		int reached = chara[ index ][4].Split( '|' ).Count( level => charaNum[ index ] >= long.Parse( level ) );
		return System.Math.Max( reached, 1 );
	}
}
