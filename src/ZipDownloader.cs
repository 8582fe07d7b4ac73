using UnityEngine;
using System.Collections;
using System.Net;

/// <summary>
/// Downloads the data files from url into persistentDataPath, one a frame.
/// </summary>
public class ZipDownloader : MonoBehaviour {
	public static ZipDownloader instance;
	// ダウンロード元 (data/ の URL)
	public string url;
	public float progress;
	// まだ取っていないファイルの数
	public int downloadProgress;
	public int downloadProgressMax;

	void Awake () {
		instance = this;
	}

	public IEnumerator Download () {
		string[] files = { "bind.csv", "stage.csv", "chara.csv", "lang_" + User.languageFile + ".csv" };
		downloadProgressMax = files.Length;
		downloadProgress = files.Length;
		using( WebClient client = new WebClient() ) {
			foreach( string file in files ) {
				client.DownloadFile( url + file, Application.persistentDataPath + "/" + file );
				downloadProgress--;
				progress = 1f - (float)downloadProgress / downloadProgressMax;
				yield return null;
			}
		}
	}
}
