using UnityEngine;

// The game's singletons: SA_Singleton's lookup, kept across scene loads, with a hook for the
// subclass when it is destroyed.
public abstract class Singleton<T> : SA_Singleton<T> where T : MonoBehaviour {

	protected virtual void Awake() {
		DontDestroyOnLoad (gameObject);
	}

	protected override void OnDestroy() {
		base.OnDestroy ();
		OnSingletonDestroy ();
	}

	protected virtual void OnSingletonDestroy() {
	}
}
