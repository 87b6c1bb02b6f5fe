/*
 * Scene component exposing an array of animation sets in the Unity inspector.
 */
using UnityEngine;

public class LevelAnimations : MonoBehaviour {
	public Animations[] animations;
}
