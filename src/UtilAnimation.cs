using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Steps through command while animating: "interval,S" sets the seconds each frame shows,
/// "asprite,NAME" shows sprite NAME on this object's Image, "change,NAME" hands over to the
/// UtilAnimation of that animName on the same object. Starts again at the first command when it is
/// switched on, and loops.
/// </summary>
public class UtilAnimation : MonoBehaviour {
	public string animName;
	public string[] command;

	bool animating;
	int index;
	float interval;
	float wait;

	public bool isAnimating {
		get { return animating; }
		set {
			if( value && !animating ) {
				index = 0;
				wait = 0;
			}
			animating = value;
		}
	}

	void Update () {
		if( !animating || command == null || command.Length == 0 ) {
			return;
		}
		wait -= Time.deltaTime;
		// 一周しても画像が出なければ次のフレームへ
		for( int i = 0; i < command.Length && wait <= 0 && animating; i++ ) {
			string[] c = command[ index ].Split( ',' );
			index = ( index + 1 ) % command.Length;
			if( c[0] == "interval" ) {
				interval = float.Parse( c[1], System.Globalization.CultureInfo.InvariantCulture );
			} else if( c[0] == "asprite" ) {
				GetComponent<Image>().sprite = Resources.Load<Sprite>( c[1] );
				wait += interval;
			} else if( c[0] == "change" ) {
				isAnimating = false;
				foreach( UtilAnimation anim in GetComponents<UtilAnimation>() ) {
					if( anim.animName == c[1] ) {
						anim.isAnimating = true;
					}
				}
			}
		}
	}
}
