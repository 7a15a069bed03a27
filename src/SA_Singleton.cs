/*
 * Instance returns the cached T. Failing that, it finds one in the scene, or creates a GameObject
 * named after the type and adds T to it. Once an instance is destroyed or the application quits,
 * Instance returns null from then on. IsDestroyed is also true before any instance has been
 * cached.
 */
using UnityEngine;

public abstract class SA_Singleton<T>: MonoBehaviour where T : MonoBehaviour {

	private static T _instance;
	private static bool applicationIsQuitting = false;


	[System.Obsolete("instance is deprectaed, plase use Instance instaed")]
	public static T instance {
		get {
			return Instance;
		}
	}

	public static T Instance {
		
		get {
				if(applicationIsQuitting) {
					return null;
				}

				if(_instance == null) {
					_instance = FindObjectOfType (typeof(T)) as T;
					if(_instance == null)  {
						_instance = new GameObject().AddComponent<T>();
						_instance.gameObject.name = _instance.GetType().Name;
					}


				} 



				return _instance; 
		}
		
		
	}

	public static bool HasInstance {
		get {
			return !IsDestroyed;
		}
	}

	public static bool IsDestroyed {
		get {
			if (_instance == null) {
				return true;
			} 
			return false;
		}
	}


	protected virtual void OnDestroy() {
		_instance = null;
		applicationIsQuitting = true;
	}

	protected virtual void OnApplicationQuit() {
		_instance = null;
		applicationIsQuitting = true;
	}


}
