// Stand-in for Unity's UnityEngine.Events: the delegate types the game's scripts pass around.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
