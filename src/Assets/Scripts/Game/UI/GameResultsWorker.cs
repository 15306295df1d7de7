/*
 * Builds and shows the end-of-game results window from the running game's state. Start must run
 * first: it fetches the UserInterface on the same object and the scene's Game, defines three
 * action counters as deferred functions, and caches five widgets by name. Show fills the window
 * and then enables the UI, so the counts are taken at that moment. The number of identified
 * hazards picks the feedback, and the two button handlers hide the UI before loading a scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Crucible.Extensions;
using Crucible.UI;
using Crucible.UI.Widgets;

public class GameResultsWorker : MonoBehaviour
{
	public Widget Frame { get; private set; }
	public Widget Feedback { get; private set; }
	public Widget Prompt { get; private set; }
	public Widget HazardCount { get; private set; }
	public Widget ActionItem { get; private set; }
	
	UserInterface ui;
	Game game;
	
	/// <summary>
	/// One result row; the default color is white.
	/// </summary>
	private class ListItem
	{
		public ListItem(string label, Func<string> func, Func<Color> colorFunc)
		{
			Label = label;
			ValueFunc = func;
			ColorFunc = colorFunc;
		}
		public ListItem(string label, Func<string> func)
			: this(label, func, () => Color.white)
		{
		}
		
		public string Label { get; private set; }
		public Func<string> ValueFunc { get; private set; }
		/// <summary>
		/// Calls ValueFunc on each read, so the text reflects game state when read rather than when
		/// the row was built.
		/// </summary>
		public string Value { get { return ValueFunc(); } }
		public Func<Color> ColorFunc { get; private set; }
	}
	
	/// <summary>
	/// Implementing IEnumerable plus an Add method is what lets Start fill this with
	/// collection-initializer syntax.
	/// </summary>
	private class ItemList : IEnumerable<ListItem>
	{
		private List<ListItem> items = new List<ListItem>();
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}
		
		public IEnumerator<ListItem> GetEnumerator()
		{
			return items.GetEnumerator();
		}
		
		public void Add(string label, Func<string> func)
		{
			items.Add(new ListItem(label, func));
		}
		
		public void Add(string label, Func<string> func, Func<Color> colorFunc)
		{
			items.Add(new ListItem(label, func, colorFunc));
		}
	}
	
	ItemList actionItems;
	
	void Start()
	{
		ui = GetComponent<UserInterface>();
		game = GameObjectExtensions.FindObjectOfType<Game>();
		
		// The lambdas capture game and count nothing until PopulateWindow reads Value. The second
		// row merges three action types, so actions [InspectArea, VisualInspection, CollectInfo]
		// give 1, 2 and 0 for the three rows.
		actionItems = new ItemList() {
			{ "# of Collect Info Actions",
				() => game.ActionsPerformed.Count(a => a == PlayerActionType.CollectInfo).ToString() },
			{ "# of Observe & Inspect Actions",
				() => game.ActionsPerformed.Count(a => (a == PlayerActionType.InspectArea
						|| a == PlayerActionType.VisualInspection
						|| a == PlayerActionType.ObserveOperation)).ToString() },
			{ "# of Involve Workers Actions",
				() => game.ActionsPerformed.Count(a => a == PlayerActionType.InvolveEmployee).ToString() }
		};
		
		Frame = ui.GetWidget("Frame");
		Feedback = ui.GetWidget("FeedbackText");
		Prompt = ui.GetWidget("PromptText");
		HazardCount = ui.GetWidget("HazardCount");
		ActionItem = ui.GetWidget("ActionItem");
	}
	
	public void Show()
	{
		PopulateWindow();
		
		ui.enabled = true;
	}
	
	void QuitButton_Clicked()
	{
		ui.enabled = false;
		// Scene index 0 is the first scene in the build settings.
		Application.LoadLevel(0);
	}
	
	void ReplayButton_Clicked()
	{
		ui.enabled = false;
		// Reloads the current scene by its index.
		Application.LoadLevel(Application.loadedLevel);
	}
	
	void PopulateWindow()
	{
		int count = game.HazardsIdentified.Count();
		HazardCount.Text = count.ToString();
		
		Frame.Text = "Manufacturing Scenario: " + game.PlayAsWorkerAreaName;
		
		// Ten is the threshold: 10 hazards shows the green result, 9 shows the yellow one.
		if (count >= 10) {
			Feedback.Text = "${Results/Worker/GreatJob}";
			Feedback.FGColor = Color.green;
			// This one level name gets its own success prompt; every other level shares the
			// default prompt.
			if (Application.loadedLevelName == "DangerZoneMD_Worker")
				Prompt.Text = "${Results/Worker/GreatJobPrompt/Hospital}";
			else
				Prompt.Text = "${Results/Worker/GreatJobPrompt}";
		} else {
			Feedback.Text = "${Results/Worker/DoBetter}";
			Feedback.FGColor = Color.yellow;
			Prompt.Text = "${Results/Worker/DoBetterPrompt}";
		}
		
		// populate list
		Action<Widget, ListItem, IDictionary<string, Widget>> act = (w, item, m) => {
			m["Label"].Text = item.Label;
			m["Count"].Text = item.Value;
			m["Count"].FGColor = item.ColorFunc();
		};
		
		ActionItem.ExpandDown(actionItems, 3f, act);
	}
}
