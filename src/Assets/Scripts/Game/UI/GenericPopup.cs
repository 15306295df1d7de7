/*
 * Queues popup requests and shows them one at a time. Each Show overload only appends to the
 * backlog. Update shows the oldest entry once the UI is disabled, so a new popup appears no
 * earlier than the next frame. OK and Cancel disable the UI before running callbacks, so a popup
 * requested from inside a callback waits for the next Update. Hide also frees the slot for the
 * next queued entry.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Crucible.UI;

public class GenericPopup : MonoBehaviour
{
	public bool Visible { get { return ui.enabled; } }
	
	UserInterface ui;

	/// <summary>
	/// Static, so it runs after the OK-specific callback on every OK click of every instance.
	/// </summary>
	public static Action GlobalOKHook;
	
	Action onOK;
	Action onCancel;
	
	private struct PopupData
	{
		public string Title;
		public string Text;
		public Action OnOK;
		public Action OnCancel;
	};
	
	List<PopupData> backlog = new List<PopupData>();

	void Start()
	{
		ui = GetComponent<UserInterface>();
	}
	
	void OKButton_Clicked()
	{
		ui.enabled = false;
		if (onOK != null)
			onOK();
		if (GlobalOKHook != null)
			GlobalOKHook();
	}
	
	void CancelButton_Clicked()
	{
		ui.enabled = false;
		if (onCancel != null)
			onCancel();
	}
	
	void Update()
	{
		// Checking ui.enabled keeps a queued popup from replacing one still on screen.
		if (!ui.enabled && backlog.Count > 0) {
			actuallyShow(backlog[0].Title, backlog[0].Text, backlog[0].OnOK, backlog[0].OnCancel);
			backlog.RemoveAt(0);
		}
	}
	
	public void Show(string title, string message)
	{
		show(title, message, null, null);
	}
	
	public void Show(string title, string message, Action onOK)
	{
		show(title, message, onOK, null);
	}
	
	public void Show(string title, string message, Action onOK, Action onCancel)
	{
		show(title, message, onOK, onCancel);
	}
	
	void show(string title, string message, Action onOK, Action onCancel)
	{
		backlog.Add(new PopupData() { Title = title, Text = message, OnOK = onOK, OnCancel = onCancel});
	}
	
	void actuallyShow(string title, string message, Action onOK, Action onCancel)
	{
		// A Cancel button is offered only when a cancel callback was given.
		ui.GetWidget("CancelButton").Visible = (onCancel != null);
		
		this.onOK = onOK;
		this.onCancel = onCancel;
		
		ui.GetWidget("Title").Text = title;
		ui.GetWidget("Message").Text = message;
		
		ui.enabled = true;
	}
	
	public void Hide()
	{
		ui.enabled = false;
	}
};
