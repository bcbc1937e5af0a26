/*
 * Keeps one globally reachable panel that hides itself at startup; static Show and Hide toggle it
 * afterwards.
 */
using UnityEngine;

public class UpgradeTree : MonoBehaviour {

    private static UpgradeTree instance;

    public static void Show()
    {
        instance.gameObject.SetActive(true);
    }

    public static void Hide()
    {
        instance.gameObject.SetActive(false);
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        Hide();
    }
}
