// Stand-in for UnityEngine.MonoBehaviour: engine messages found by reflection (any access level, inherited), coroutines.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken;
		internal bool _onEnableCalled;
		internal bool _started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			var message = Messages.Find(GetType(), methodName);
			if (message == null || !typeof(IEnumerator).IsAssignableFrom(message.Method.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			var routine = (IEnumerator)Messages.Call(this, message, value, false);
			return routine == null ? null : Engine.StartCoroutine(this, routine, methodName);
		}

		/// <summary>
		/// Only the by-name overload exists here; Unity can also stop a coroutine by its
		/// IEnumerator or Coroutine.
		/// </summary>
		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, methodName); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this, null); }

		internal void Activate()
		{
			if (!_awoken)
			{
				_awoken = true;
				Messages.Send(this, "Awake");
			}
			if (_enabled && !_onEnableCalled && !_destroyed && _gameObject.activeInHierarchy)
			{
				_onEnableCalled = true;
				Messages.Send(this, "OnEnable");
			}
		}

		internal void Deactivate(bool stopCoroutines)
		{
			if (stopCoroutines) Engine.StopCoroutines(this, null);
			if (!_onEnableCalled) return;
			_onEnableCalled = false;
			Messages.Send(this, "OnDisable");
		}
	}

	internal sealed class ScriptMessage
	{
		internal MethodInfo Method;
		internal Type Parameter;
	}

	internal static class Messages
	{
		private static readonly ConcurrentDictionary<(Type, string), ScriptMessage> Cache = new ConcurrentDictionary<(Type, string), ScriptMessage>();

		internal static ScriptMessage Find(Type type, string name)
		{
			return Cache.GetOrAdd((type, name), key =>
			{
				for (var t = key.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name != key.Item2 || m.IsGenericMethodDefinition) continue;
						var ps = m.GetParameters();
						if (ps.Length <= 1) return new ScriptMessage { Method = m, Parameter = ps.Length == 1 ? ps[0].ParameterType : null };
					}
				}
				return null;
			});
		}

		// Calls a message as Unity does: an exception is logged and the caller goes on; a coroutine method is started.
		internal static bool Send(MonoBehaviour target, string name, object arg = null)
		{
			var message = Find(target.GetType(), name);
			if (message == null) return false;
			Call(target, message, arg, true);
			return true;
		}

		internal static object Call(MonoBehaviour target, ScriptMessage message, object arg, bool startCoroutine)
		{
			try
			{
				object[] args = null;
				if (message.Parameter != null) args = new[] { arg ?? (message.Parameter.IsValueType ? Activator.CreateInstance(message.Parameter) : null) };
				var result = message.Method.Invoke(target, args);
				if (startCoroutine && result is IEnumerator routine) target.StartCoroutine(routine);
				return result;
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}
	}
}
