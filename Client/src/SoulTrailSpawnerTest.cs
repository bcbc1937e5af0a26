/*
 * Collects the direct children of _spawnNodeParent at Start, then runs an endless coroutine that
 * sends soul trails from those children toward _spawnNodeDestination, each lasting _duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoulTrailSpawnerTest : MonoBehaviour
{
	[SerializeField]
	private GameObject _spawnNodeParent;

    [SerializeField]
    private GameObject _spawnNodeDestination;

	[SerializeField]
	private float _duration;

	private List<GameObject> _spawnNodes;

	protected virtual void Start()
	{
		_spawnNodes = new List<GameObject>();

		// Store spawn nodes
		foreach (Transform item in _spawnNodeParent.transform)
		{
			_spawnNodes.Add(item.gameObject);
		}

		StartCoroutine(SpawnSoulTrails());
	}

	private IEnumerator SpawnSoulTrails()
	{
		// With three children a cycle lasts four seconds: three trails one second apart, a
		// one-second pause, then three trails together, the last coinciding with the next cycle's
		// first.
		while(true)
		{
			foreach (var spawnNode in _spawnNodes)
			{
				SoulTrail.CreateSoulTrail(spawnNode.transform.position, _spawnNodeDestination.transform.position, _duration);

				yield return new WaitForSeconds(1.0f);
			}

			yield return new WaitForSeconds(1.0f);

			foreach (var spawnNode in _spawnNodes)
			{
				SoulTrail.CreateSoulTrail(spawnNode.transform.position, _spawnNodeDestination.transform.position, _duration);
			}
		}
	}
}
