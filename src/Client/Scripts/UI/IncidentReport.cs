/*
 * Fills in and shows the incident report popup from an Incident: localized labels, costs, a
 * randomly chosen injury message and the victim's portrait. The frame height depends on whether
 * the management-failure section is shown. Pressing OK hides the popup and calls the handler
 * passed to Show.
 */
using System;
using UnityEngine;
using Crucible.UI;
using Widgets = Crucible.UI.Widgets;
using Crucible;
using Crucible.Extensions;
using Crucible.Localization;

#pragma warning disable 0618
public class IncidentReport : MonoBehaviour
{
    public delegate void OKHandler();

    public Game Game;

    private UserInterface ui;
    private OKHandler okHandler;
    AudioSource  audio_source;
    /// <summary>
    /// Mirrors whether the popup's UserInterface is enabled.
    /// </summary>
    public bool Visible
    {
        get { return ui.enabled; }
    }

    private void Awake()
    {
        Game = FindObjectOfType(typeof(Game)) as Game;
        ui = GetComponent<UserInterface>();
        audio_source = GameObjectExtensions.FindObjectOfType<AudioSource>();
    }

    public void Show(Incident incident, OKHandler handler)
    {
        okHandler = handler;

        var frame = ui.GetWidget("Frame");
        frame.Text = string.Format(Localizer.Translate("${Incident_Report/Popup_Title_Prefix}"));
        ui.GetWidget("Injury").Text = string.Format(Localizer.Translate("${Incident_Report/Injury_Label} {0}"), incident.Type);
        ui.GetWidget("Location").Text = string.Format(Localizer.Translate("${Incident_Report/Location_Label} {0}"), incident.Cause.FullLocation);
        // Both costs use currency format with no decimal places.
        ui.GetWidget("DirectCost").Text = String.Format("{0:C0}", incident.DirectCost);
        ui.GetWidget("IndirectCost").Text = String.Format("{0:C0}", incident.IndirectCostPerTurn);
        ui.GetWidget("IndirectDuration").Text = string.Format(Localizer.Translate("${Incident_Report/Indirect_Duration}"), incident.ActiveDuration);
        ui.GetWidget("ToolInfo").Text = string.Format(Localizer.Translate("${Incident_Report/Investigate_Duration}"), incident.TurnsToInvestigate);
        // Random.Range with int bounds returns 0, 1 or 2, so InjuryResultStrings needs at least
        // three entries; the victim's HazardSource label comes first.
        ui.GetWidget("InjuryMessage").Text = incident.Victim.GetComponent<HazardSource>().Label + " " + incident.InjuryResultStrings[UnityEngine.Random.Range(0, 3)];
        ui.GetWidget<Widgets.Image>("Portrait").Texture = incident.Victim.GetComponent<HazardSource>().PopupImage;
        var mfFrame = ui.GetWidget("ManagementFailFrame");
        // The frame grows to the parent's yMax plus 95 when the management-failure frame is shown,
        // and plus 90 when it is hidden.
        if(incident.ManagementFail) {
            mfFrame.Visible = true;
            frame.LocalRect = frame.LocalRect.WithSize(
                frame.LocalRect.width,
                mfFrame.Parent.LocalRect.yMax+95
                );
        }
        else { 
            mfFrame.Visible = false;
            frame.LocalRect = frame.LocalRect.WithSize(
                frame.LocalRect.width,
                mfFrame.Parent.LocalRect.yMax+90
                );
        }

        ui.enabled = true;

    }

    /// <summary>
    /// The popup is hidden before the handler runs, so the handler can show it again.
    /// </summary>
    private void OKButton_Clicked()
    {
        ui.enabled = false;
        if (okHandler != null)
            okHandler();
    }
}
