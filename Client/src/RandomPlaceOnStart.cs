/*
 * On Start, fills a new child container with a random number of randomly chosen prefabs. Each one
 * is scattered on the local XZ plane within the given bounds and scaled uniformly by a random
 * factor. When the prefab list is empty, it only logs a message.
 */
using UnityEngine;

// Creates a group of grass prefabs and scales them around
public class RandomPlaceOnStart : MonoBehaviour
{
	public GameObject[] Prefab = new GameObject[0];
	public int MinNumber = 2;
	public int MaxNumber = 6;
	
	public float XMaxPosition = 1;
	public float XMinPosition = -1;
	public float ZMaxPosition = 1;
	public float ZMinPosition = -1;
	
	public float copyScaleMax = 1.0f;
	public float copyScaleMin = 1.0f;
	
	void Start()
	{
		if(Prefab.Length > 0)
		{
			GameObject container = new GameObject("Grass");
			container.transform.parent = this.transform;
			container.transform.localPosition = new Vector3(0, 0, 0);
			
			int length = Prefab.Length;
			
			// The integer Random.Range excludes its upper bound, so the defaults 2 and 6 yield 2
			// to 5 copies.
			int NumberNeeded = Random.Range(MinNumber,MaxNumber);
			for(int i = 0; i < NumberNeeded; i++)
			{
				// The same exclusive bound keeps the index inside the array.
				int index = Random.Range(0,length);
				GameObject go = Prefab[index];
				GameObject instance = (GameObject)Instantiate(go);
				instance.isStatic = gameObject.isStatic;
				instance.transform.parent = container.transform;
				instance.transform.localPosition = new Vector3(0, 0, 0);
				Vector3 pos = new Vector3(Random.Range(XMinPosition,XMaxPosition), 0, Random.Range(ZMinPosition,ZMaxPosition));
				instance.transform.localPosition = pos;
				float randomScale = Random.Range(copyScaleMin, copyScaleMax);
				instance.transform.localScale = new Vector3(randomScale,randomScale,randomScale);
	
			}
		}
		else
		{
			Debug.Log(gameObject.name + "has no grass prefabs hooked up!");
		}
	}
}
