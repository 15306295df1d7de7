/*
 * Runs the incident investigation dialog. Show fills in the incident text and the hazards revealed
 * so far, then either offers another paid investigation step or marks the investigation complete.
 * Continue spends energy through Game and redraws by calling Show again. The stored completion
 * action runs when the investigation ends, or when no further hazards are revealed.
 */
using UnityEngine;
using System;
using System.Linq;
using Crucible.Extensions;
using Crucible.UI.Widgets;
using Crucible.Localization;

#pragma warning disable 0618
public class IncidentInvestigation : MonoBehaviour
{
    public Game Game;
    public HazardDisplay HazardDisplay;
    private Crucible.UI.UserInterface ui;

    private Incident incident;
    private Action completionAction;
    private bool complete = false;

    // Use this for initialization
    void Start()
    {
        Game = FindObjectOfType(typeof(Game)) as Game;
        ui = GetComponent<Crucible.UI.UserInterface>();
    }



    /// <summary>
    /// Each call rebuilds the dialog and re-enables it, so ContinueButton_Clicked uses it as a
    /// refresh.
    /// </summary>
    public void Show(Incident i, Action completion)
    {
        this.completionAction = completion;
        this.incident = i;

        ui.GetWidget("Frame").Text = "Investigate Incident";
        ui.GetWidget("InjuryLabel").Text = "Injury: " + i.Type;
        ui.GetWidget("LocationLabel").Text = "Location: " + i.Cause.FullLocation;
        ui.GetWidget("ContinueButton").Visible = true;

        ui.GetWidget("Flavor").Text = i.CurrentExplanation;

        var revealed = i.CurrentRevealedHazards.ToArray();
        var container = ui.GetWidget("HazardList");
        container.RemoveAllChildren();
        for (int j = 0; j < revealed.Length; j++)
        {
            var hazard = revealed[j];
            var hud = HazardDisplay.Create(hazard);
            var r = hud.LocalRect;
            // Stacks the hazard displays with a 2-unit gap: the third one (j = 2) sits two heights
            // plus 4 below the first.
            hud.LocalRect = hud.LocalRect.WithPosition(r.x, r.y + j * (r.height + 2));
            container.AddChild(hud);
        }

        if (i.NextEnergyCost > 0)
        {
            // The translated format gets the cost and an "s" suffix unless the cost is 1.
            ui.GetWidget("InvestigateLabel").Text = String.Format(Localizer.Translate("${Action_Popup/Action_Text/Continue_Investigate}"), i.NextEnergyCost, i.NextEnergyCost == 1 ? string.Empty : "s");
            ui.GetWidget("FinishButton").Text = "${Incident_Investigation/Cancel}";
            complete = false;
        }
        else
        {
            ui.GetWidget("ContinueButton").Visible = false;
            ui.GetWidget("FinishButton").Text = "${Incident_Investigation/Finish}";
            // Every call to Show that reaches this branch advances the incident's investigation
            // level.
            i.AdvanceInvestigationLevel();
            complete = true;
        }

        ui.enabled = true;
    }

    private void ContinueButton_Clicked()
    {
        // A failed attempt shows the not-enough-energy popup, whose callback disables this dialog.
        if (!Game.TryInvestigateIncident(incident))
        {
            ModalManager.GenericPopup.Show(
                "${Not_Enough_Energy/Popup_Title}",
                "${Not_Enough_Energy/Popup_Text/Investigate}",
                () => { ui.enabled = false; }
            );
            return;
        }

        var revealed = incident.CurrentRevealedHazards.ToArray();
        // With nothing revealed, the dialog hides Continue and runs the completion action right
        // away.
        if (revealed.Length == 0)
        {
            ModalManager.GenericPopup.Show(
                "${No_More_Information/Popup_Title}",
                "${No_More_Information/Popup_Text}",
                () => { ui.enabled = false; }
            );
            ui.GetWidget("ContinueButton").Visible = false;
            if (completionAction != null)
                completionAction();
            return;
        }

        ui.enabled = false;
        Show(incident, completionAction);
    }

    /// <summary>
    /// In the cancel case, complete is false, so the dialog closes without running the completion
    /// action.
    /// </summary>
    private void FinishButton_Clicked()
    {
        ui.enabled = false;
        if (complete && completionAction != null)
            completionAction();
    }

}
