// Stand-in for NGUI (Tasharen): UISprite, an atlas sprite widget; it holds the name of the sprite it shows.
using UnityEngine;

public class UISprite : UIWidget
{
    [SerializeField] string mSpriteName;

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; }
    }
}
