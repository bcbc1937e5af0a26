/*
 * Component that attaches an integer PrefabId to its GameObject.
 */
using UnityEngine;

public class PrefabMetaData : MonoBehaviour
{
	public int PrefabId;
}
