// Stand-in for NGUI (Tasharen): UILocalize, which puts the localized text of its key on the object's label.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
    [SerializeField] string mKey;

    // Setting the key shows its text at once.
    public string key
    {
        get { return mKey; }
        set
        {
            mKey = value;
            Apply();
        }
    }

    void OnEnable()
    {
        Apply();
    }

    void Start()
    {
        Apply();
    }

    // With no key the label is left as it is.
    void Apply()
    {
        UILabel label = GetComponent<UILabel>();
        if (label != null && !string.IsNullOrEmpty(mKey)) label.text = Localization.Get(mKey);
    }
}
