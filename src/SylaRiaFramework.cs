using UnityEngine;
using UnityEngine.EventSystems;

namespace SylaRiaFramework {
	/// <summary>
	/// Receives the string messages that buttons and views send with ExecuteEvents.
	/// </summary>
	public interface IRecieverMessage : IEventSystemHandler {
		void OnRecieve( string callFuncName, GameObject sender, string param );
	}

	public static class FindDeepExtension {
		// 子孫を深さ優先で探す (非アクティブも含む)。見つからなければ null
		public static GameObject FindDeep( this Transform self, string name ) {
			foreach( Transform child in self ) {
				if( child.name == name ) {
					return child.gameObject;
				}
				GameObject found = child.FindDeep( name );
				if( found != null ) {
					return found;
				}
			}
			return null;
		}

		public static GameObject FindDeep( this GameObject self, string name ) {
			return self.transform.FindDeep( name );
		}
	}
}
