using System.Linq;

using UnityEngine;

using Crucible.Localization;
using Crucible.UI;

/// <summary>
/// Makes the hazard widgets the other popups list: filled copies of the hidden "Hazard" template of
/// its own view (the view itself is never shown).
/// </summary>
public class HazardDisplay : MonoBehaviour
{
	UserInterface ui;

	void Awake()
	{
		ui = GetComponent<UserInterface>();
	}

	public Widget Create(Hazard hazard, bool showCorrectedState = false)
	{
		Widget display = ui.GetWidget("Hazard").CloneRecursively();
		display.Visible = true;

		part(display, "HazardType").Text = hazard.Type.ToLocalizedString();
		part(display, "HazardLocation").Text = hazard.FullLocation;
		part(display, "HazardSeverity").Text = "${Hazard_Display/Severity} " + hazard.Severity.ToLocalizedString();
		part(display, "HazardExposure").Text = "${Hazard_Display/Exposure} " + hazard.Exposure.ToLocalizedString();

		Widget state = part(display, "HazardState");
		state.Visible = showCorrectedState;
		state.Text = hazard.Mitigated ? "${Hazard_Display/Fixed} " + hazard.MitigationText : "${Hazard_Display/Not_Fixed}";

		return display;
	}

	static Widget part(Widget display, string name)
	{
		return display.Descendents.First(w => w.Name == name);
	}
}
