/*
 * Sets the static instance in Awake, so other code reaches its bind dictionary through
 * SystemManager.instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class SystemManager : MonoBehaviour {
	public static SystemManager instance;
	// 画面の間で渡す値 (selectNum, charaEvo)
	public Dictionary<string, object> bind = new Dictionary<string, object>();

	void Awake () {
		instance = this;
	}
}
