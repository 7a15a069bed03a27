// Stand-in for Unity's Android Java bridge: plain objects; Settings.Secure.getInt(resolver, "adb_enabled") reads ANDROID_ADB_ENABLED (default 1).
using System;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		readonly string m_ClassName;

		public AndroidJavaObject(string className, params object[] args) { m_ClassName = className; }

		public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }
		public T GetStatic<T>(string fieldName) { return Answer<T>(fieldName, new object[0]); }

		/// <summary>
		/// No Java runs here, unlike Unity's bridge. A member gives a new object, the adb_enabled
		/// setting, or default(T).
		/// </summary>
		T Answer<T>(string member, object[] args)
		{
			if (typeof(T) == typeof(AndroidJavaObject))
				return (T)(object)new AndroidJavaObject(m_ClassName + "." + member);
			if (m_ClassName == "android.provider.Settings$Secure" && member == "getInt" && (string)args[1] == "adb_enabled")
				return (T)(object)int.Parse(Environment.GetEnvironmentVariable("ANDROID_ADB_ENABLED") ?? "1");
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
