/*
 * Takes a screenshot through a coroutine: Capture asks for the file, then yields one frame at a
 * time until it exists and hands its path to the callback.
 */
using UnityEngine;
using System.Collections;

public class ScreenShotCamera : MonoBehaviour {
	public static ScreenShotCamera instance;

	void Awake () {
		instance = this;
	}

	// 画面を persistentDataPath/Img/src.png に撮ってから callback を呼ぶ
	public void ScreenShot ( System.Action<string> callback ) {
		StartCoroutine( Capture( callback ) );
	}

	IEnumerator Capture ( System.Action<string> callback ) {
		string path = Application.persistentDataPath + "/Img/src.png";
		ScreenCapture.CaptureScreenshot( path );
		while( !System.IO.File.Exists( path ) ) {
			yield return null;
		}
		callback( path );
	}
}
