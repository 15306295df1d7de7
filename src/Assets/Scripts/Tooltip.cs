/*
 * Shows a title and subtitle for whichever owner last called Show; a later Hide clears the text
 * only when that same owner asks. On mouse movement Update calls UpdatePosition and Hide(false),
 * and Hide(false) changes nothing.
 */
using System.Collections;
using Crucible.Extensions;
using Crucible.UI;
using UnityEngine;

public class Tooltip : MonoBehaviour
{
	UserInterface ui;
	object owner;
	Vector2 lastMousePosition;

	void Start()
	{
		ui = GetComponent<UserInterface>();

	}

	void Update()
	{
		var mousePosition = UserInterface.GetMousePosition();
		if (mousePosition != lastMousePosition) {
			UpdatePosition();
			Hide(false);
		}
		lastMousePosition = mousePosition;
	}

	void UpdatePosition()
	{
	}

	public void Hide(object owner)
	{
		if (this.owner == owner)
			Hide(true);
	}

	void Hide(bool forReal)
	{
		if (forReal)
			Show(owner, "", "");
	}

	public void Show(object owner, string title, string subtitle)
	{
		this.owner = owner;
		ui.GetWidget ("Title").Text = title;
		ui.GetWidget ("Subtitle").Text = subtitle;

		Show ();
	}

	void Show()
	{
	}

	IEnumerator FadeIn()
	{
		yield return null;
	}
}
