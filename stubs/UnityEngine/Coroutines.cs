// Stand-in for Unity's yield instructions, Coroutine, AsyncOperation and WWW (local files only: nothing leaves the machine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Coroutine only holds an owner, routine and wait state for the scheduler. An AsyncOperation
	/// is done once Engine's frame count passes the WaitFrame it was made at.
	/// </summary>
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;

		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Seconds, EndOfFrame, Child, Poll }

		internal readonly MonoBehaviour _owner;
		internal readonly IEnumerator _routine;
		internal readonly string _name;
		internal readonly List<Coroutine> _waiters = new List<Coroutine>();
		internal bool _finished;
		internal Wait _wait;
		internal int _waitFrame;
		internal double _until;
		internal Func<bool> _poll;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			_owner = owner;
			_routine = routine;
			_name = name;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		private readonly int _startFrame;
		private readonly bool _done;

		internal AsyncOperation(bool done)
		{
			_done = done;
			_startFrame = Engine.WaitFrame;
		}

		public bool isDone { get { return _done || Engine._frame > _startFrame; } }
		public float progress { get { return isDone ? 1f : 0f; } }
	}

	public class WWW
	{
		private readonly byte[] _bytes = new byte[0];

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			this.url = url;
			if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				try { _bytes = File.ReadAllBytes(new Uri(url).LocalPath); }
				catch (Exception e) { error = "Couldn't open file " + url + ": " + e.Message; }
			}
			else
			{
				error = "network not available here";
			}
		}

		public string url { get; }
		public string error { get; }
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public byte[] bytes { get { return _bytes; } }
		public string text { get { return TextAsset.Decode(_bytes); } }
		/// <summary>
		/// A new 8x8 Texture2D on each read, whatever the bytes hold; Unity decodes the downloaded
		/// image.
		/// </summary>
		public Texture2D texture { get { return new Texture2D(8, 8); } }
	}
}
