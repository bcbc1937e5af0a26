/*
 * Swaps one diagram sprite to highlight a formation position, reached statically through the
 * instance registered in Awake.
 */
using UnityEngine;
using System;

public class FormationDiagram : MonoBehaviour
{
    #region Singleton
    private static FormationDiagram _instance;
    #endregion

    #region Variables
    private UISprite _sprite;
    #endregion

    #region Public methods
    public static void HighlightPositionIndex(int index)
    {
        // Index is zero-based: 0 selects the sprite "diagram_1".
        _instance._sprite.spriteName = String.Format("diagram_{0}", index + 1);
    }
    #endregion

    #region Unity lifecycle
    protected virtual void Awake()
    {
        _instance = this;
        _sprite = GetComponent<UISprite>();
    }
    #endregion
}
