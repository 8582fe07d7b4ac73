/*
 * Builds the image list from the loaded character table, one file per evolution name in column 7
 * split on '|' (names "A|B" give N_1.png and N_2.png), then downloads them. The count is kept on
 * StartController.instance.openAssetBundleCnt, so progressAB reaches 1 only if that count starts
 * at zero; App.Load must run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Net;

/// <summary>
/// Fetches the character images chara_popup/N_E.png, one per character N and evolution E, one a frame.
/// </summary>
public class DownloadManager : MonoBehaviour {
	public static DownloadManager instance;
	public float progressAB;
	public int totalAB;

	void Awake () {
		instance = this;
	}

	public IEnumerator Download () {
		List<string> files = new List<string>();
		for( int n = 1; n <= App.chara.Count; n++ ) {
			for( int e = 1; e <= App.chara[ n - 1 ][7].Split( '|' ).Length; e++ ) {
				files.Add( "chara_popup/" + n + "_" + e + ".png" );
			}
		}
		totalAB = files.Count;
		System.IO.Directory.CreateDirectory( Application.persistentDataPath + "/chara_popup" );
		using( WebClient client = new WebClient() ) {
			foreach( string file in files ) {
				client.DownloadFile( ZipDownloader.instance.url + file, Application.persistentDataPath + "/" + file );
				StartController.instance.openAssetBundleCnt++;
				progressAB = (float)StartController.instance.openAssetBundleCnt / totalAB;
				yield return null;
			}
		}
	}
}
