/*
 * Shows a hazard card for the chosen control, with its cash and energy costs and the hazard's
 * remaining turns. Callbacks registered through OnNextClose run once, when the close button is
 * next clicked.
 */
using System;

using UnityEngine;

using Crucible.Extensions;
using Crucible.UI;

/// <summary>
/// Tells the player which control now fixes a hazard, what it cost and how long it lasts.
/// </summary>
public class MitigationPopup : MonoBehaviour
{
	public HazardDisplay HazardDisplay;

	UserInterface ui;
	event Action nextClose;

	void Awake()
	{
		ui = GetComponent<UserInterface>();
		// This overrides any HazardDisplay set in the inspector.
		HazardDisplay = GameObjectExtensions.FindObjectOfType<HazardDisplay>();
	}

	public void Show(Hazard hazard, Hazard.MitigationData mitigation)
	{
		Widget placeholder = ui.GetWidget("HazardPlaceholder");
		// Clear the card left from the previous showing.
		placeholder.RemoveAllChildren();
		placeholder.AddChild(HazardDisplay.Create(hazard));

		// The duration shown is the hazard's MitigationTurnsLeft, not the control's Duration.
		int turns = hazard.MitigationTurnsLeft;

		ui.GetWidget("ControlText").Text = mitigation.Text;
		// The doubled braces let the ${...} key pass through string.Format, and C0 formats the
		// cost as currency with no decimals.
		ui.GetWidget("CashCost").Text = string.Format("${{Mitigation/Cash_Label}} {0:C0}", mitigation.CashCost);
		ui.GetWidget("EnergyCost").Text = string.Format("${{Mitigation/Energy_Label}} {0} ${{Energy_Label}}{1}",
			mitigation.EnergyCost, mitigation.EnergyCost == 1 ? string.Empty : "s");
		ui.GetWidget("Duration").Text = string.Format("${{Mitigation/Duration_Label}} {0} ${{Turn_Label}}{1}",
			turns, turns == 1 ? string.Empty : "s");

		ui.enabled = true;
	}

	public void OnNextClose(Action f)
	{
		nextClose += f;
	}

	void CloseButton_Clicked()
	{
		ui.enabled = false;

		if (nextClose != null)
		{
			// Clear the callbacks before invoking them, so any callback registered during the call
			// waits for the following close.
			Action close = nextClose;
			nextClose = null; // only applies to the next close, no more
			close();
		}
	}
}
