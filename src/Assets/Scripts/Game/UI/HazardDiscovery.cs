/*
 * Shows a window listing hazards found at a source. Show asks HazardDisplay for one widget per
 * hazard and stacks the rows in a scroll view. It then sizes the view, and the frame around it, to
 * fit the rows. Callbacks registered with OnNextClose run once when the window is next closed and
 * are then dropped. The second Show builds the title from the action and the source, then calls
 * the first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Crucible.Extensions;
using Crucible.Localization;
using Crucible.UI;
using Crucible.UI.Widgets;

public class HazardDiscovery : MonoBehaviour
{
	public Game Game;
	public HazardDisplay HazardDisplay;
	
	UserInterface ui;
	List<Widget> displayWidgets = new List<Widget>();
	event Action nextClose;
	
	void Start()
	{
		Game = (Game)FindObjectOfType(typeof(Game));
		HazardDisplay = (HazardDisplay)FindObjectOfType(typeof(HazardDisplay));

		ui = GetComponent<UserInterface>();
	}
	
	void CloseButton_Clicked()
	{
		ui.enabled = false;
		
		if (nextClose != null) {
			nextClose();
			nextClose = null; // only applies to the next close, no more
		}
	}

	public bool Visible() {
		return ui.enabled;
	}
	
	public void OnNextClose(Action f)
	{
		// Handlers accumulate until the next close and then run together.
		nextClose += f;
	}
	
	public void Show(string title, string description, Texture image, Hazard[] hazards)
	{
		Widget windowFrame = ui.GetWidget("Frame");
		displayWidgets.Clear();
		
		windowFrame.Text = title;
		
		ScrollView HazardListWidget = ui.GetWidget<ScrollView>("HazardList");
		HazardListWidget.RemoveAllChildren();
		
		for (int i = 0; i < hazards.Length; ++i) {
			Hazard hazard = hazards[i];
			
			Widget w = HazardDisplay.Create(hazard);
			Rect r = w.LocalRect;
			// Each row is offset by its index times its height plus 2, so 30-high rows start at 0,
			// 32 and 64.
			w.LocalRect = r.WithOffset(0, i * (r.height + 2));
			
			var rect = HazardListWidget.ViewRect;
			// The content height becomes the bottom edge of the row just added, so after the loop
			// it is the last row's yMax.
			HazardListWidget.ViewRect = rect.WithSize(rect.width, w.LocalRect.yMax);
			
			HazardListWidget.AddChild(w);
			
			displayWidgets.Add(w);
		}
		
		HazardListWidget.LocalRect = HazardListWidget.LocalRect.WithHeight(HazardListWidget.ViewRect.height);
		// The frame is the list height plus a fixed 189, so a 96-high list gives a 285-high frame.
		windowFrame.LocalRect = windowFrame.LocalRect.WithHeight(HazardListWidget.LocalRect.height + 80 + 50 + 6 + 50 + 3);
		
		ui.enabled = true;
	}
	
	public void Show(PlayerActionType action, HazardSource source, Hazard[] hazards)
	{
		string title = action.ToLocalizedString() + ": " + source.Label;
		
		// For CollectInfo, the parent object's name is appended unless the source is one of the
		// two named sources.
		if (action == PlayerActionType.CollectInfo && source.name != "OSHA Data" && source.name != "Company Records") {
			title += " (" + source.transform.parent.name + ")";
		}
		
		if (action == PlayerActionType.InvolveEmployee) {
			// For InvolveEmployee, the whole title is replaced. This step needs an Employee
			// component on the source.
			title = source.Label + ", " + source.GetComponent<Employee>().Title;
		}
		
		Show(title, source.Description, source.PopupImage, hazards);
	}
}
