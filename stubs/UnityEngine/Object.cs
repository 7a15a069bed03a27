// Stand-in for Unity's Object: identity, "null once destroyed", Destroy at the end of the frame,
// FindObjectOfType(s) over active objects, and Instantiate with Unity's serialized-field copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int nextId;
		readonly int id = ++nextId;
		internal bool destroyed;
		string objName = "";
		public HideFlags hideFlags;

		public virtual string name { get { return objName; } set { objName = value; } }
		public int GetInstanceID() { return id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
		public override int GetHashCode() { return id; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b) { return ReferenceEquals(a, b) || (IsNull(a) && IsNull(b)); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Engine.QueueDestroy(obj, Time.time + t); }
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object obj)
		{
			// A child GameObject's root is marked here; Unity applies this only to root
			// GameObjects and logs a warning for others.
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.keepOnLoad = true;
		}

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			// Only the component lists of GameObjects active in the hierarchy are searched,
			// whereas Unity's search also returns active GameObjects themselves.
			return Engine.gameObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.components)
				.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();
		}

		// Instantiate: new instances through each class's constructor, serialized fields copied,
		// references inside the copied hierarchy pointed at the copies; the copy wakes at once.
		public static Object Instantiate(Object original) { return Instantiate(original, null, false); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Copy(original, null, false, true, position, rotation);
			return copy;
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }
		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) { return Copy(original, parent, worldPositionStays, false, Vector3.zero, Quaternion.identity); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent, false); }

		static Object Copy(Object original, Transform parent, bool stays, bool place, Vector3 position, Quaternion rotation)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) return CloneAsset(original);
			var map = new Dictionary<Object, Object>();
			GameObject root = CopyHierarchy(source, map);
			root.name = source.name + "(Clone)";
			foreach (var pair in map.ToList())
				if (pair.Key is Component c && !(c is Transform))
					CopyFields(c, pair.Value, c.GetType(), map, 0);
			if (place) { root.transform.localPosition = position; root.transform.localRotation = rotation; }
			if (parent != null) root.transform.SetParent(parent, stays);
			Engine.Wake(root);
			return map[original];
		}

		static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name, false);
			map[source] = go;
			go.activeSelfValue = source.activeSelf;
			go.layer = source.layer;
			go.tag = source.tag;
			Transform st = source.transform, t = go.transform;
			map[st] = t;
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			foreach (Component c in source.components)
				if (!(c is Transform))
				{
					var copy = (Component)Activator.CreateInstance(c.GetType(), true);
					go.Attach(copy);
					map[c] = copy;
				}
			foreach (Transform child in st.children.ToList())
				CopyHierarchy(child.gameObject, map).transform.SetParent(t, false);
			return go;
		}

		static Object CloneAsset(Object original)
		{
			var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
			CopyFields(original, copy, original.GetType(), null, 0);
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		// The fields Unity serializes: public or [SerializeField], not [NonSerialized], static,
		// const or readonly. The stand-ins' own components keep all their non-[NonSerialized] state.
		static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] fields;
			if (fieldCache.TryGetValue(type, out fields)) return fields;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool stub = t.Assembly == typeof(Object).Assembly;
					if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(NonSerializedAttribute))) continue;
					if (stub || f.IsPublic || f.IsDefined(typeof(SerializeField))) list.Add(f);
				}
			return fieldCache[type] = list.ToArray();
		}

		static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(type))
			{
				object value;
				if (TryCopyValue(f.GetValue(from), f.FieldType, map, depth, out value)) f.SetValue(to, value);
			}
		}

		static bool Serializable(Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsArray
				|| typeof(IList).IsAssignableFrom(t) || typeof(IDictionary).IsAssignableFrom(t) || t.Assembly == typeof(Object).Assembly
				|| (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly);
		}

		static bool TryCopyValue(object value, Type type, Dictionary<Object, Object> map, int depth, out object result)
		{
			result = value;
			if (!Serializable(type) || depth > 10) return false;
			// A null field stays null here, while Unity's serializer turns a null field of a
			// [Serializable] class into a new empty instance.
			if (value == null || value is string || type.IsPrimitive || type.IsEnum) return true;
			if (value is Object o)
			{
				Object mapped;
				if (map != null && map.TryGetValue(o, out mapped)) result = mapped;
				return true;
			}
			if (value is Array array)
			{
				Type element = type.GetElementType();
				var copy = Array.CreateInstance(element, array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					object item;
					copy.SetValue(TryCopyValue(array.GetValue(i), element, map, depth + 1, out item) ? item : null, i);
				}
				result = copy;
				return true;
			}
			// Entries that fail to copy are dropped, so a list whose element type Unity would not
			// serialize comes out empty instead of keeping the constructor's value.
			if (value is IList list && value.GetType().IsGenericType)
			{
				Type element = value.GetType().GetGenericArguments()[0];
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object entry in list)
				{
					object item;
					if (TryCopyValue(entry, element, map, depth + 1, out item)) copy.Add(item);
				}
				result = copy;
				return true;
			}
			if (value is IDictionary dictionary)
			{
				// Dictionaries are copied into a new one of the same type, though Unity does not
				// serialize dictionaries at all.
				result = Activator.CreateInstance(value.GetType(), dictionary);
				return true;
			}
			// The runtime type is copied, so a derived instance in a base-typed field keeps its
			// type; Unity serializes by the declared field type unless [SerializeReference] is
			// used.
			Type actual = value.GetType();
			object clone = value;
			if (!actual.IsValueType)
				clone = actual.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
					? Activator.CreateInstance(actual, true) : RuntimeHelpers.GetUninitializedObject(actual);
			CopyFields(value, clone, actual, map, depth + 1);
			result = clone;
			return true;
		}
	}
}
