/*
 * Plays one-shot sound effects loaded from Resources by path, through an AudioSource that Awake
 * adds to this object.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {
	public static SoundManager instance;
	AudioSource audioSource;

	void Awake () {
		instance = this;
		audioSource = gameObject.AddComponent<AudioSource>();
	}

	// 効果音を一回鳴らす
	public void Play ( string path ) {
		audioSource.PlayOneShot( Resources.Load<AudioClip>( path ) );
	}
}
