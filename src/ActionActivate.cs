/*
 * Loads one offer entry from SocialManager.Instance.ActionData into this popup and sets up its
 * text and buttons. The opener instantiates the window and then calls Init with the entry index.
 * Init copies the entry's fields, picks the description, toggles buy or ok, and finally calls
 * ActionCalculation.
 */
using System;



using UnityEngine;

using UnityEngine.SocialPlatforms;



public class ActionActivate : MonoBehaviour

{

	public GameObject buyActionBtn;

	public GameObject okActionBtn;

	[HideInInspector]
	public int indexActionData;

	[HideInInspector]
	public string code = "0";

	[HideInInspector]
	public string message = string.Empty;

	[HideInInspector]
	public string image = string.Empty;

	[HideInInspector]
	public float koef = 1f;

	[HideInInspector]
	public float[] koefs = new float[]
	{
		1f,
		1f,
		1f,
		1f,
		1f,
		1f,
		1f,
		1f,
		1f,
		1f,
		1f,
		1f
	};

	private DevtodevSolitaire analytics
	{
		get
		{
			return DevtodevSolitaire.Instance;
		}
	}

	private void Start()
	{
		this.analytics.reasonBuyingSale = "Action window";
	}

	public void Init(int index = 0)

	{

		this.indexActionData = index;

		this.code = SocialManager.Instance.ActionData[this.indexActionData.ToString()].Code;

		this.message = SocialManager.Instance.ActionData[this.indexActionData.ToString()].Message;

		this.image = SocialManager.Instance.ActionData[this.indexActionData.ToString()].Image;

		this.koef = SocialManager.Instance.ActionData[this.indexActionData.ToString()].Koef;

		// Copies into the existing 12-slot array, so the entry's Koefs must hold at least 12
		// values.
		for (int i = 0; i < this.koefs.Length; i++)
		{
			this.koefs[i] = SocialManager.Instance.ActionData[this.indexActionData.ToString()].Koefs[i];
		}

		UILabel descriptionLabel = base.gameObject.transform.Find("Container").Find("PopupWindow").Find("ActionDescription").GetComponent<UILabel>();

		if (this.message != string.Empty)
		{
			// Stored messages contain literal backslash-n pairs, and this turns them into real
			// line breaks.
			descriptionLabel.text = this.message.Replace("\\n", "\n");
		}
		else if (SocialManager.Instance.ActionData["0"].type == TypeAction.Beginner ||
			     SocialManager.Instance.ActionData["1"].type == TypeAction.Beginner)
		{
			// With no custom message, a Beginner entry in slot "0" or "1" picks this text,
			// whatever the index.
			descriptionLabel.text = Localization.Get("ActionMsg102_b");
		}
		else
		{
			// Code "104" reuses the "102" text, so "105" gives "ActionMsg105" but "104" gives
			// "ActionMsg102".
			descriptionLabel.text = Localization.Get("ActionMsg" + ((this.code != "104") ? this.code : "102"));
		}

		if (this.buyActionBtn)
		{
			// Codes 102, 104 and 105 offer a purchase, and any other code shows only the ok
			// button.
			if (this.code == "102" || this.code == "104" || this.code == "105")
			{
				if (this.okActionBtn)
				{
					this.okActionBtn.SetActive(false);
				}

				this.buyActionBtn.SetActive(true);
			}
			else
			{
				this.buyActionBtn.SetActive(false);

				if (this.okActionBtn)
				{
					this.okActionBtn.SetActive(true);
				}
			}
		}

		SocialManager.Instance.ActionCalculation(null, null, null, null, null);
	}

	public void BuySpecialOffer()
	{
		this.analytics.SpecialOfferBuy();
	}
}
