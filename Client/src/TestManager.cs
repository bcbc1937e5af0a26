/*
 * Runs the listed Test objects one at a time in list order: each is instantiated, subscribed and
 * run, and its completion logs the result, unsubscribes, destroys its GameObject and starts the
 * next.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestManager : MonoBehaviour
{
	[SerializeField]
	private List<Test> tests;

	private int testIndex;

	private Test currentTest;

	private void Start()
	{
		testIndex = 0;
		RunNextTest();
	}

	private void RunNextTest()
	{
		if (testIndex < tests.Count)
		{
			currentTest = Instantiate(tests[testIndex]) as Test;
			currentTest.TestCompleted += HandleTestCompleted;
			++testIndex;

			currentTest.Run();
		}
		else
		{
			Debug.Log("All tests complete.");
		}
	}

	private void HandleTestCompleted(Test test, bool passed, string reason)
	{
		test.TestCompleted -= HandleTestCompleted;

		Debug.Log(string.Format("{0} {1}: {2}", test, passed ? "passed" : "failed", reason));

		Destroy(test.gameObject);

		RunNextTest();
	}
}
