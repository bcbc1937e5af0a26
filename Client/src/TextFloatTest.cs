/*
 * Collects the children of _spawnNodeParent at Start, then loops forever over them, creating one
 * damage TextFloat per second at the next child, with a random value such as -57 drawn from 10 to
 * 299.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TextFloatTest : MonoBehaviour
{
	[SerializeField]
	private GameObject _spawnNodeParent;

	private List<GameObject> _spawnNodes;

	protected virtual void Start()
	{
		_spawnNodes = new List<GameObject>();

		// Store spawn nodes
		foreach (Transform item in _spawnNodeParent.transform)
		{
			_spawnNodes.Add(item.gameObject);
		}

		StartCoroutine(SpawnDamageText());
	}

	private IEnumerator SpawnDamageText()
	{
		while(true)
		{
			foreach (var spawnNode in _spawnNodes)
			{
				TextFloat.Create(string.Format("-{0}", Random.Range(10,300)), TextFloat.Type.Damage, spawnNode.transform, true);
				// Wait for a tick
				yield return new WaitForSeconds(1.0f);
			}
		}
	}
}
