/*
 * Base for runnable tests: subclasses implement Run and call CompleteTest, which raises
 * TestCompleted with the outcome if anything subscribed; Log prefixes messages with the test.
 */
using UnityEngine;

public abstract class Test : MonoBehaviour
{
	public delegate void TestCompletedDelegate(Test test, bool passed, string reason);

	public event TestCompletedDelegate TestCompleted;

	public abstract void Run();

	protected void CompleteTest(bool passed, string reason)
	{
		if (TestCompleted != null)
		{
			TestCompleted(this, passed, reason);
		}
	}

	protected void Log(string message)
	{
		Debug.Log(string.Format("[TEST: {0}] {1}", this, message));
	}
}
