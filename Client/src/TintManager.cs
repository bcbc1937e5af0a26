/*
 * Singleton holding the global tint level and the set of tiles exempt from it. Selecting an
 * ability raises the target tint and records that ability's valid target tiles. Deselecting lowers
 * the target to zero, and Update eases the current amount toward the target. The static accessors
 * read the instance set in Awake, so one must exist before they are called.
 */
using UnityEngine;
using System.Collections.Generic;
using TickShared;

public class TintManager : MonoBehaviour
{
    public const float kTintDuration = 0.3f;

    const float kTintSpeed = 2f;
    const float kTintMax = 0.6f;

    static TintManager _instance;

    public static float TintAmount { get { return _instance._tintAmount; } }

    float _tintAmount;
    float _tintTarget;
    ICollection<Vector2i> _untintedTiles;

    public static void UpdateUntintedTiles()
    {
        _instance.DoUpdateUntintedTiles();
    }

    public static float TintAmountAtPosition(Vector3 position)
    {
        float tintAmount = 0f;
        if (Map.Instance != null)
        {
            Vector2i tilePosition = Map.Instance.TilePositionFromWorld(position);
            tintAmount = TintAmountForTilePosition(tilePosition);
        }
        return tintAmount;
    }

    public static float TintAmountForTilePosition(Vector2i position)
    {
        if(_instance._untintedTiles != null && _instance._untintedTiles.Contains(position))
        {
            return 0f;
        }

        return _instance._tintAmount;
    }
    
    void DoUpdateUntintedTiles()
    {
        Ability ability = GameModel.Instance.UIController.SelectedAbility;
        if(ability == null)
        {
            _untintedTiles = null;
            return;
        }

        _untintedTiles = ability.ValidTargetTiles;

        if(!CameraTintRenderTexture.IsUsingRenderTexture)
        {
            foreach(Tile tile in Map.Instance.AllTiles)
            {
                // Without the render texture, each tile's stencil object is shown exactly when the
                // tile is a valid target.
                tile.Stencil.SetActive(_untintedTiles.Contains(tile.Position));
            }
        }
    }

    void Awake()
    {
        _instance = this;
        _tintTarget = 0f;
        _untintedTiles = null;
    }

    private void OnDestroy()
    {
        _untintedTiles = null;
    }

    private void Start()
    {
        GameModel.Instance.UIController.SelectedAbilityChanged += HandleSelectedAbilityChanged;
    }

    void HandleSelectedAbilityChanged(Ability ability)
    {
        if(ability == null)
        {
            _tintTarget = 0f;
        }
        else
        {
            _tintTarget = kTintMax;
            // The tiles come from the UI controller's selected ability, not from the argument.
            UpdateUntintedTiles();
        }
    }

    void Update()
    {
        if(_tintAmount != _tintTarget)
        {
            float delta = _tintTarget - _tintAmount;
            // Moves at 2 units per second, so going from 0 to the 0.6 maximum takes 0.3 seconds.
            // The clamp stops overshoot, since the targets set here are only 0 and kTintMax.
            _tintAmount += Mathf.Sign(delta) * kTintSpeed * Time.deltaTime;
            _tintAmount = Mathf.Clamp(_tintAmount,0,kTintMax);
        }
    }
}
