using UnityEngine;

/// <summary>
///     On the window Resources "UI/ServicesMessageWindow": the message whose text key SocialManager
///     sets (its UILocalize).
/// </summary>
public class ServicesMessage : MonoBehaviour
{
    public GameObject message;
}
