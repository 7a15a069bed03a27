/*
 * Extension helpers: an indexed foreach, a name lookup under a GameObject, and a reset of a
 * Transform's local values.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace MyExtensions
{
	public static class MyExtensions
	{
		/// <summary>
		/// Passes each element with its zero-based position, so the third element arrives with
		/// index 2.
		/// </summary>
		public static void Each<T>(this IEnumerable<T> ie, Action<T, int> action)
		{
			int i = 0;
			foreach (var e in ie)
			{
				action(e, i++);
			}
		}

		public static GameObject FindObject(this GameObject parent, string name)
	    {
	        // Passing true includes inactive objects, and the result also holds the parent's own
	        // Transform, so the parent itself can match; the first match found is returned,
	        // otherwise null.
	        Transform[] children = parent.GetComponentsInChildren(typeof(Transform), true) as Transform[];
	        foreach (Transform transform in children)
	        {
	            if (transform.name == name)
	            {
	                return transform.gameObject;
	            }
	        }
	        return null;
	    }

		public static void Reset(this Transform t)
		{
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
		}
	}
}
