/*
 * Turns a spirit tile's visual effects and sounds on while a unit occupies it and off when it
 * leaves. Awake spawns the optional effect objects as children of the tile and subscribes to the
 * tile's occupant updates.
 */
using UnityEngine;

public class SpiritTile : MonoBehaviour {

    private Tile tile;
    public GameObject FXprefab;
    public GameObject FXquad;
    public AudioClip EnterTileSound;
    public AudioClip ExitTileSound;

    GameObject obj;
    GameObject quad;
    int AwakeSoundStop = 0;

    void Awake () {
        tile = GetComponent<Tile>();

        if(FXprefab != null)
        {
            obj = Instantiate(FXprefab) as GameObject;
            obj.isStatic = this.gameObject.isStatic;

            obj.transform.parent = transform;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            obj.transform.localScale = Vector3.one;
        }

        if(FXquad != null)
        {
            quad = Instantiate(FXquad) as GameObject;
            quad.isStatic = this.gameObject.isStatic;
            quad.transform.parent = transform;
            Vector3 pos = Vector3.zero;
            // Raised 0.005 above the tile so the quad sits just over its surface.
            pos.y = 0.005f;
            quad.transform.localPosition = pos;
        }

        tile.OccupyingUnitUpdated += HandleOccupyingUnitUpdated;
        // Applies the initial state once, while AwakeSoundStop is still 0, so an empty tile hides
        // its effects without playing the exit sound.
        HandleOccupyingUnitUpdated();
        ++AwakeSoundStop;
    }

    void HandleOccupyingUnitUpdated()
    {
        if(tile.OccupyingUnit != null)
        {
            if(quad != null)
                quad.SetActive(true);
            if(obj != null)
                obj.SetActive(true);
            if(EnterTileSound != null)
                AudioManager.PlaySound(EnterTileSound, this.gameObject, false, true); // 3D
        }
        else if(tile.OccupyingUnit == null) 
        {
            if(quad != null)
                quad.SetActive(false);
            if(obj != null)
                obj.SetActive(false);
            if(ExitTileSound != null) // The sound doesn't play at the first frame when the spirit tile is initialized.
                if(AwakeSoundStop > 0) 
                    AudioManager.PlaySound(ExitTileSound, this.gameObject, false, true); // 3D
        }
    }
}
