// Stand-in for NGUI (Tasharen): UIButton, a clickable widget that runs its onClick delegates when it is enabled.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    [SerializeField] string mNormalSprite;

    // The sprite shown in the normal state; setting it shows it on the object's sprite.
    public string normalSprite
    {
        get
        {
            if (mNormalSprite != null) return mNormalSprite;
            UISprite sprite = GetComponent<UISprite>();
            return sprite != null ? sprite.spriteName : null;
        }
        set
        {
            mNormalSprite = value;
            UISprite sprite = GetComponent<UISprite>();
            if (sprite != null) sprite.spriteName = value;
        }
    }

    // Clickable: the script enabled and its collider, if it has one, enabled. Setting it turns
    // the collider on or off, or the script itself when there is no collider.
    public bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider col = GetComponent<Collider>();
            return col == null || col.enabled;
        }
        set
        {
            Collider col = GetComponent<Collider>();
            if (col != null) col.enabled = value;
            else enabled = value;
        }
    }

    // NGUI's click message: a disabled button takes no click.
    protected virtual void OnClick()
    {
        if (isEnabled) EventDelegate.Execute(onClick);
    }
}
