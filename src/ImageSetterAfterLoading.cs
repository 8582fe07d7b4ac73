using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Puts the downloaded image persistentDataPath/path.png into this object's Image.
/// </summary>
public class ImageSetterAfterLoading : MonoBehaviour {
	public string path;

	public void Load () {
		Texture2D texture = new Texture2D( 2, 2 );
		texture.LoadImage( System.IO.File.ReadAllBytes( Application.persistentDataPath + "/" + path + ".png" ) );
		Sprite sprite = Sprite.Create( texture, new Rect( 0, 0, texture.width, texture.height ), new Vector2( 0.5f, 0.5f ) );
		sprite.name = path;
		GetComponent<Image>().sprite = sprite;
	}
}
