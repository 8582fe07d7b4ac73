/*
 * Shows damage numbers: Init, on the instance set in Awake, adds a positioned Text child that is
 * destroyed half a second later.
 */
using UnityEngine;
using UnityEngine.UI;

public class DamageDisp : MonoBehaviour {
	public static DamageDisp instance;

	void Awake () {
		instance = this;
	}

	// ダメージの数字を半秒だけ出す
	public void Init ( string text, Vector3 position ) {
		GameObject disp = new GameObject( "Text_Damage" );
		disp.transform.SetParent( transform );
		disp.transform.position = position;
		disp.AddComponent<Text>().text = text;
		Destroy( disp, 0.5f );
	}
}
