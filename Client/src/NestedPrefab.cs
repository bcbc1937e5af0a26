/*
 * On Awake, spawns m_prefab as a child reset to this object's origin, rotation and unit scale, and
 * destroys it after m_life seconds when m_destroy is set.
 */
using UnityEngine;

public class NestedPrefab : MonoBehaviour
{
    public GameObject m_prefab;
	public bool m_destroy;
	public float m_life = 2f;

	void Awake()
	{
		if (null != m_prefab)
		{
			GameObject o = Instantiate(m_prefab, transform.position, transform.rotation) as GameObject;
			o.isStatic = gameObject.isStatic;
			o.transform.parent = this.transform;
			o.transform.localPosition = Vector3.zero;
			o.transform.localRotation = Quaternion.identity;
			o.transform.localScale = Vector3.one;

			if (m_destroy)
			{
				Destroy(o, m_life);
			}
		}
	}
}
