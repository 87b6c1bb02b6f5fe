/*
 * Holds one offer's settings, and DownloadImage is a coroutine that fetches the Image URL and
 * keeps the texture in Img.
 */
using System.Collections;

using System.Collections.Generic;


using UnityEngine;



public class ActionData

{

	public string Code
	{
		get;
		set;
	}

	public string Message
	{
		get;
		set;
	}

	public string Image
	{
		get;
		set;
	}

	public TypeAction type;

	public float Koef
	{
		get;
		set;
	}

	public float[] Koefs = new float[]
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

	public Texture2D Img;

	public IEnumerator DownloadImage()
	{
		WWW www = new WWW(this.Image);

		yield return www;

		this.SaveImage(
			www.texture);

		www.Dispose();
	}

	private void SaveImage(Texture2D img = null)
	{
		// A null or destroyed texture leaves any earlier Img unchanged.
		if (img)
		{
			this.Img = img;
		}
	}
}
