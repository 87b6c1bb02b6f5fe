/*
 * Animates the star while the pointer hovers. On hover it plays forward the star's tweeners in
 * tween group 1; on hover out it resets the star's scale to 1.
 */
using UnityEngine;

public class ProgressBarArea : MonoBehaviour
{
    public GameObject star;

    private void OnHover(bool isOver)
    {
        if (isOver)
        {
            UITweener[] components = star.GetComponents<UITweener>();
            foreach (UITweener tweener in components)
            {
                if (tweener.tweenGroup == 1)
                {
                    tweener.PlayForward();
                }
            }
        }
        else
        {
            UITweener[] components = star.GetComponents<UITweener>();
            foreach (UITweener tweener in components)
            {
                if (tweener.tweenGroup == 1)
                {
                    // This snaps the scale back instead of reversing the tween. Disabling the
                    // tweener stops it from writing the scale again.
                    star.transform.localScale = new Vector3(1f, 1f, 1f);
                    tweener.enabled = false; 
                }
            }
        }
    }
}
