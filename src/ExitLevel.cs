using UnityEngine;

/// <summary>
///     On the continue window: the five booster-pack offers, of which Level shows one.
/// </summary>
public class ExitLevel : MonoBehaviour
{
    public GameObject[] packs;
}
