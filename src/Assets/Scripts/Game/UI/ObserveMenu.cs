/*
 * Keeps the observe menu's toggles in step with the area and equipment pickers. Toggles named
 * "<item>Toggle" define the items. A change on one toggle switches the other toggles off and turns
 * its own picker on or off.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Crucible.UI;
using Crucible.UI.Widgets;

/// <summary>
/// The action bar's observe menu: its toggles turn the area and equipment pickers on for their action.
/// </summary>
public class ObserveMenu : MonoBehaviour
{
	UserInterface ui;
	AreaPicker areaPicker;
	EquipmentPicker equipmentPicker;

	IEnumerable<string> ItemNames
	{
		get
		{
			// Only toggles ending in "Toggle" count, and the six-letter suffix is stripped, so
			// "AreasToggle" gives "Areas".
			return ui.GetWidget("ObserveMenu").Children
				.OfType<Toggle>()
				.Where(x => x.Name.EndsWith("Toggle"))
				.Select(x => x.Name.Substring(0, x.Name.Length - 6));
		}
	}

	void Awake()
	{
		ui = GetComponent<UserInterface>();
		areaPicker = GetComponent<AreaPicker>();
		equipmentPicker = GetComponent<EquipmentPicker>();
	}

	void Start()
	{
		// Every toggle starts off.
		ClearItems();
	}

	void SelectItem(string which, bool on)
	{
		Toggle toggle = ui.GetWidget<Toggle>(which + "Toggle");

		// Setting the toggle's state may raise its Changed handler again; when the toggle is
		// already on, as in that handler, the other items are switched off instead.
		if (on && !toggle.State)
		{
			toggle.State = true;
		}
		else if (on)
		{
			foreach (string other in ItemNames.Where(x => x != which))
			{
				ui.GetWidget<Toggle>(other + "Toggle").State = false;
			}
		}
		else if (toggle.State)
		{
			toggle.State = false;
		}
	}

	public void ClearItems()
	{
		foreach (string item in ItemNames)
		{
			SelectItem(item, false);
		}
	}

	void AreasToggle_Changed(bool state)
	{
		SelectItem("Areas", state);
		areaPicker.Activate(PlayerActionType.InspectArea, state);
	}

	void EquipmentToggle_Changed(bool state)
	{
		SelectItem("Equipment", state);
		equipmentPicker.Activate(PlayerActionType.VisualInspection, state);
	}
}
