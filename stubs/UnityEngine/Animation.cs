// Stand-in for Unity's legacy Animation, AnimationState and AnimationClip: states play over their clip's length on game time; nothing moves.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// An AnimationState is never ticked: its time is the stored time plus the Time.time passed
	/// since it was last set, times speed. A Once or Default state stops only when enabled is read
	/// past the clip's length.
	/// </summary>
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2,
		PingPong = 4
	}

	public class AnimationClip : Object
	{
		internal float _length;

		public float length { get { return _length; } }
		public WrapMode wrapMode { get; set; }
	}

	public class AnimationState
	{
		private readonly Animation _owner;
		private float _time;
		private float _anchor;
		private float _speed = 1f;
		private bool _playing;

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			_owner = owner;
			this.clip = clip;
			this.name = name;
			wrapMode = clip.wrapMode;
		}

		public AnimationClip clip { get; }
		public string name { get; }
		public int layer { get; set; }
		public float weight { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip.length; } }

		public float time
		{
			get { return _playing ? _time + (Time.time - _anchor) * _speed : _time; }
			set { _time = value; _anchor = Time.time; }
		}

		public float speed
		{
			get { return _speed; }
			set { time = time; _speed = value; }
		}

		/// <summary>Playing: a Once/Default state ends when its time passes the clip's length.</summary>
		public bool enabled
		{
			get
			{
				var mode = wrapMode == WrapMode.Default ? _owner.wrapMode : wrapMode;
				if (_playing && (mode == WrapMode.Default || mode == WrapMode.Once) && Mathf.Abs(time) >= length) Stop();
				return _playing;
			}
			set { if (value && !_playing) { time = time; _playing = true; } else if (!value && _playing) { time = time; _playing = false; } }
		}

		internal void Play()
		{
			time = 0f;
			_playing = true;
		}

		internal void Stop()
		{
			_playing = false;
			_time = 0f;
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		private readonly List<AnimationState> _states = new List<AnimationState>();

		public AnimationClip clip { get; set; }
		public WrapMode wrapMode { get; set; }

		public AnimationState this[string name] { get { return _states.Find(s => s.name == name); } }

		public void AddClip(AnimationClip clip, string newName)
		{
			_states.RemoveAll(s => s.name == newName);
			_states.Add(new AnimationState(this, clip, newName));
			if (this.clip == null) this.clip = clip;
		}

		public bool Play()
		{
			var state = clip == null ? null : _states.Find(s => s.clip == clip);
			return state != null && Play(state.name);
		}

		public bool Play(string animation)
		{
			var state = this[animation];
			if (state == null) return false;
			foreach (var s in _states) if (s != state && s.layer == state.layer) s.Stop();
			state.Play();
			return true;
		}

		/// <summary>
		/// Switches at once, like Play, and ignores any fade length, where Unity fades the state in
		/// over it.
		/// </summary>
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }

		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			var state = this[animation];
			if (state == null) return;
			state.weight = targetWeight;
			state.enabled = targetWeight > 0f;
		}

		public bool IsPlaying(string name)
		{
			var state = this[name];
			return state != null && state.enabled;
		}

		public void Stop() { foreach (var s in _states) s.Stop(); }

		public IEnumerator GetEnumerator() { return _states.ToArray().GetEnumerator(); }
	}
}
