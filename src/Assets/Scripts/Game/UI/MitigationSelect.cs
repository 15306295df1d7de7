/*
 * Lists the hazard's available controls on a template-expanded set of buttons and fills in each
 * one's costs and duration range. Clicking a button passes that control to Game.TryMitigateHazard.
 * On success the select closes and MitigationPopup shows the result; otherwise a not-enough-energy
 * popup appears and the select stays open.
 */
using System.Linq;

using UnityEngine;

using Crucible.Collections;
using Crucible.Extensions;
using Crucible.UI;
using Crucible.UI.Widgets;

/// <summary>
/// Offers the controls available for a hazard and applies the one the player chooses.
/// </summary>
public class MitigationSelect : MonoBehaviour
{
	public Game Game;
	public HazardDisplay HazardDisplay;

	UserInterface ui;

	void Awake()
	{
		ui = GetComponent<UserInterface>();
		Game = GameObjectExtensions.FindObjectOfType<Game>();
		HazardDisplay = GameObjectExtensions.FindObjectOfType<HazardDisplay>();
	}

	public void Show(Hazard hazard)
	{
		Widget placeholder = ui.GetWidget("HazardPlaceholder");
		placeholder.RemoveAllChildren();
		placeholder.AddChild(HazardDisplay.Create(hazard));

		// The order is fixed, and controls marked unavailable are dropped; if only the Engineering
		// and Fix controls are available, they become rows 0 and 1.
		var controls = new[] {
			new Pair<string, Hazard.MitigationData>("PPE", hazard.PPEMitigation),
			new Pair<string, Hazard.MitigationData>("Administrative", hazard.AdministrativeMitigation),
			new Pair<string, Hazard.MitigationData>("Engineering", hazard.EngineeringMitigation),
			new Pair<string, Hazard.MitigationData>("Substitution", hazard.SubstitutionMitigation),
			new Pair<string, Hazard.MitigationData>("Fix", hazard.GenericMitigation)
		}.Where(p => p.Second.Available).ToArray();

		// This creates widgets named "Control[0]" and so on, one for each control, which the loop
		// looks up by suffix.
		ui.Layout.ExpandWidgetTemplate("Control", controls.Length);

		for (int i = 0; i < controls.Length; i++)
		{
			Hazard.MitigationData mitigation = controls[i].Second;
			string suffix = "[" + i + "]";

			Button button = ui.GetWidget<Button>("Control" + suffix);
			// Each row is pushed down by its index times the button height plus a 6 unit gap; with
			// a height of 40, the rows sit at 0, 46 and 92.
			button.LocalRect = button.LocalRect.WithOffset(0, i * (button.LocalRect.height + 6));

			ui.GetWidget("ControlType" + suffix).Text = controls[i].First;
			ui.GetWidget("ControlText" + suffix).Text = mitigation.Text;
			ui.GetWidget("ControlCashCost" + suffix).Text = string.Format("{0:C0}", mitigation.CashCost);
			ui.GetWidget("ControlEnergyCost" + suffix).Text = string.Format("{0} ${{Energy_Label}}{1}",
				mitigation.EnergyCost, mitigation.EnergyCost == 1 ? string.Empty : "s");
			// The shortest duration is never shown below 1; with a Duration of 2, a negative
			// variance of 3 and a positive variance of 1, the text reads "1-3".
			ui.GetWidget("ControlDuration" + suffix).Text = string.Format("{0}-{1} ${{Turn_Label}}s",
				Mathf.Max(1, mitigation.Duration - mitigation.NegativeDurationVariance),
				mitigation.Duration + mitigation.PositiveDurationVariance);

			// mitigation is declared inside the loop, so each button's lambda captures its own
			// control.
			button.Clicked += () => apply(hazard, mitigation);
		}

		ui.enabled = true;
	}

	void apply(Hazard hazard, Hazard.MitigationData mitigation)
	{
		// On failure, the select stays open so the player can pick another control.
		if (!Game.TryMitigateHazard(hazard, mitigation))
		{
			ModalManager.GenericPopup.Show("${Not_Enough_Energy/Popup_Title}", "${Not_Enough_Energy/Popup_Text/Mitigate}");
			return;
		}

		ui.enabled = false;
		ModalManager.MitigationPopup.Show(hazard, mitigation);
	}

	void CancelButton_Clicked()
	{
		ui.enabled = false;
	}
}
