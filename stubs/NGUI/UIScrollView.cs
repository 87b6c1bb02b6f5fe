// Stand-in for NGUI (Tasharen): UIScrollView, a scrolled panel; it holds the pivot its content is pinned to.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

    // NGUI moves the content so that its bounds meet the clipped area at contentPivot. Nothing is
    // laid out or clipped here, so there is nothing to move.
    public void ResetPosition() { }

    // NGUI updates its scroll bars from the content's place; there are none here.
    public void UpdatePosition() { }
}
