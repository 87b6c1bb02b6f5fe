/*
 * Closes the parent's tutorial on click, unless the current hint must be closed through its
 * target.
 */
using UnityEngine;

public class TutorialDeactivate : MonoBehaviour {

	private TutorialActivate tutorial;

	private void OnClick()
	{
		tutorial = gameObject.transform.parent.gameObject.GetComponent<TutorialActivate> ();

		if(!tutorial.ClosingByCard(tutorial.level.CurrentLevel))
		{
			tutorial.CloseTutorial();
		}
	}
}
