/*
 * Instance makes one T with new() on first read, then returns it.
 */
using UnityEngine;

public abstract class SA_NonMonoSingleton<T> where T : SA_NonMonoSingleton<T>, new() {

	private static T _Instance;
	public static T Instance {
		get {
			if (_Instance == null) {
				_Instance = new T();
			}
			return _Instance;
		}
	}




}
