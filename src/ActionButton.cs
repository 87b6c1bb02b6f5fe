/*
 * Opens the offer popup on click, using the beginner prefab if entry "0" or "1" is a Beginner
 * offer and the regular one otherwise. The window goes under "UI Root", is initialized and
 * animated open, and the display is reported to analytics.
 */
using System;



using UnityEngine;



public class ActionButton : MonoBehaviour

{

	public GameObject wndAction;

	public GameObject wndActionBeginner;

	private GameObject wnd;

	private SocialManager SM
	{
		get
		{
			return SocialManager.Instance;
		}
	}

	private void OnClick()
	{
		if (SM.ActionData["0"].type == TypeAction.Beginner ||
			SM.ActionData["1"].type == TypeAction.Beginner)
		{
			this.wnd = UnityEngine.Object.Instantiate<GameObject>(this.wndActionBeginner);
		}
		else
		{
			this.wnd = UnityEngine.Object.Instantiate<GameObject>(this.wndAction);
		}

		this.wnd.transform.parent = GameObject.Find("UI Root").transform;

		this.wnd.transform.localScale = new Vector3(1f, 1f, 1f);

		// A button named "ActionButton" opens entry 0, and any other name opens entry 1.
		this.wnd.GetComponent<ActionActivate>().Init(base.name != "ActionButton" ? 1 : 0);

		this.wnd.GetComponent<WindowAnimation>().OpenWindow();

		GameObject.Find("[devtodev_initialize]").GetComponent<DevtodevSolitaire>().SpecialOfferDisplay("button tap");
	}
}
