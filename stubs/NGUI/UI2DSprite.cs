// Stand-in for NGUI (Tasharen): UI2DSprite, a widget showing a Unity Sprite; it holds the sprite.
using UnityEngine;

public class UI2DSprite : UIWidget
{
    [SerializeField] Sprite mSprite;

    public Sprite sprite2D
    {
        get { return mSprite; }
        set { mSprite = value; }
    }
}
