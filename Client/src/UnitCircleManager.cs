/*
 * Attaches a circle to each spawned unit, parented to the unit just above its origin, and textures
 * it as friendly or enemy.
 */
using UnityEngine;

public class UnitCircleManager : MonoBehaviour
{
    public const float circleHeight = 0.02f;

    [SerializeField]
    private UnitCircle unitCirclePrefab;
    [SerializeField]
    private Texture friendlyTexture;
    [SerializeField]
    private Texture enemyTexture;


    void Start() 
    {
        GameModel.Instance.UnitSpawned += HandleUnitSpawned;
	}

    private void HandleUnitSpawned(Attributes unit)
    {
        UnitCircle createdUnit = (Instantiate(unitCirclePrefab) as UnitCircle);
        // Because the circle is parented to the unit, it moves with the unit and is destroyed
        // along with it.
        createdUnit.transform.parent = unit.transform;

        Vector3 localPosition = Vector3.zero;
        // The offset is 0.02 up from the unit's origin in local space.
        localPosition.y = circleHeight;

        createdUnit.transform.localPosition = localPosition;

        if (unit.IsAllied())
        {
            createdUnit.ChangeTexture(friendlyTexture);
        }
        else
        {
            createdUnit.ChangeTexture(enemyTexture);
        }
    }
}
