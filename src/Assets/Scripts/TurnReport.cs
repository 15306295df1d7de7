/*
 * Fills and opens the end-of-turn report from the game's turn log: turn title, cash earned, cash
 * spent on mitigations and incidents, and a list of fixed hazards. Show turns on a backdrop and
 * enables the UI; the next-turn button hides both before starting the next turn. Visible reports
 * whether the UI is enabled.
 */
using System.Linq;
using Crucible;
using Crucible.Extensions;
using Crucible.Localization;
using Crucible.UI;
using Crucible.UI.Widgets;
using UnityEngine;

public class TurnReport : MonoBehaviour
{
	public Game Game;

	UserInterface ui;
	HazardDisplay HazardDisplay;

	void Start()
	{
		Game = (Game)FindObjectOfType(typeof(Game));
		HazardDisplay = (HazardDisplay)FindObjectOfType(typeof(HazardDisplay));
		ui = GetComponent<UserInterface>();
	}
	
    public bool Visible
    {
        get { return ui.enabled; }
    }

	public void Show()
	{
		ui.GetWidget("Title").Text = string.Format(Localizer.Translate("${Turn_Report/Popup_Title}"), Game.Turn);

		ui.GetWidget("CashEarned").Text = string.Format("{0:C0}", Game.TurnLog.CashEarned);

		var expired = Game.TurnLog.ExpiredMitigations;
		var fixedHazards = Game.TurnLog.MitigatedHazards.Select(h => h.ChosenMitigation);
		var newIncidents = Game.TurnLog.NewIncidents;
		var existingIncidents = Game.TurnLog.ActiveIncidents.Except(newIncidents);

		ui.GetWidget("CashBurnedHazards").Text = string.Format("{0:C0}",
			fixedHazards.Sum(d => d.CashCost));
		// New incidents are charged their direct cost, while incidents that were already active
		// are charged only their per-turn indirect cost.
		ui.GetWidget("CashBurnedIncidents").Text = string.Format("{0:C0}",
		     newIncidents.Sum(i => i.DirectCost) + existingIncidents.Sum(i => i.IndirectCostPerTurn));

		var hazards = Game.TurnLog.MitigatedHazards.ToArray();

		ui.GetWidget("MitigationHeading").Text = string.Format("Hazards Fixed ({0})", hazards.Length);

		ui.GetWidget("ExpirationText").Visible = expired.Count > 0;

		var list = ui.GetWidget<ScrollView>("HazardList");
		list.RemoveAllChildren();

		// Rows stack with a 2-unit gap and the view grows to the last row's bottom: with rows 30
		// high, row 2 sits at 64 and the view is 94 tall.
		for (int i = 0; i < hazards.Length; i++) {
			var hazard = hazards[i];
			var control = HazardDisplay.Create(hazard);
			var r = control.LocalRect;
			var y = i * (r.height + 2);
			control.LocalRect = r.WithOffset(0, y);
			list.ViewRect = new Rect(0, 0, list.LocalRect.width, y + r.height);
			list.AddChild(control);
		}

		ModalManager.ShowBackdrop(true);

		ui.enabled = true;
	}

	void NextTurnButton_Clicked()
	{
		ModalManager.ShowBackdrop(false);
		ui.enabled = false;
		Game.BeginNextTurn();
	}
}
