/*
 * Shows the first starCount star sprites and hides the rest.
 */
using UnityEngine;

public class StarIcons : MonoBehaviour
{
  [SerializeField] private UISprite[] _stars;

  public void ShowStars(int starCount)
  {
    for (int i = 0; i < _stars.Length; i++)
    {
      _stars[i].enabled = (i < starCount);
    }
  }
}
