// Stand-in for MegaFiers' page-flip modifier (MegaPageFlip): holds the turn of the flip, which the game drives; no mesh is bent.
using UnityEngine;

public class MegaPageFlip : MonoBehaviour
{
    /// <summary>How far the page has turned, set in the scene and by the game (100 at rest, down to 0).</summary>
    public float turn;
}
