// Stand-in for Unity's script attributes, audio components and the Android Java bridge (a device stand-in: calls give null, defaults or bare objects).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type[] Types;

		public RequireComponent(Type requiredComponent) { Types = new[] { requiredComponent }; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { componentMenu = menuName; }

		public string componentMenu { get; }
	}

	public class AudioClip : Object
	{
		internal float _length;

		public float length { get { return _length; } }
	}

	/// <summary>Plays nothing; counts as playing for the clip's length (or until stopped, when looping).</summary>
	public class AudioSource : Behaviour
	{
		private bool _playing;
		private float _startTime;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public int priority { get; set; } = 128;

		public bool isPlaying { get { return _playing && clip != null && (loop || Time.time - _startTime < clip.length); } }

		public void Play()
		{
			_playing = true;
			_startTime = Time.time;
		}

		public void Stop() { _playing = false; }
	}

	/// <summary>A Java object on the device: there is no Java side here, so calls return the type's default, or a bare
	/// stand-in object where a Java object is asked for (so device queries read as "nothing there").</summary>
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		internal string className { get; }

		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return Default<T>(methodName); }
		public T CallStatic<T>(string methodName, params object[] args) { return Default<T>(methodName); }
		public T GetStatic<T>(string fieldName) { return Default<T>(fieldName); }
		public void Dispose() { }

		private static T Default<T>(string member)
		{
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(member) : default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
