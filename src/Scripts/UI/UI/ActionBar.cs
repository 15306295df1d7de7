/*
 * Drives the action bar's root menus and the per-turn list of incident toggles. Root menu names
 * come from the toggles under "ToggleBar", and OpenRootMenu keeps each toggle and its "…Menu"
 * widget in step, opening one menu at a time. Each new turn builds one toggle per active incident
 * that can be investigated, and only one of them may be selected at a time. Update greys out the
 * Investigate toggle while no such incident exists, and clears the incident toggles when the last
 * one goes.
 */
using Crucible;
using Crucible.Extensions;
using Crucible.UI;
using Crucible.UI.Widgets;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

	[RequireComponent(typeof(Crucible.UI.UserInterface))]
	public class ActionBar : MonoBehaviour
	{
		public Game Game;
		
		private IEnumerable<string> RootMenuNames
		{
			get
			{
				// Strips the six-character "Toggle" suffix, so "ObserveToggle" yields "Observe".
				return ui.GetWidget("ToggleBar").Children.OfType<Toggle>().Where(x=>x.Name.EndsWith("Toggle")).Select(x=>x.Name.Substring(0, x.Name.Length-6));
			}
		}

		private UserInterface ui;
		private EmployeePicker employeePicker;
		private AreaPicker areaPicker;
		private EquipmentPicker equipmentPicker;
		private bool investigateShown;

		void Start()
		{
			Game = (Game)FindObjectOfType(typeof(Game));
			Game.TurnStarted += OnNewTurn;
			employeePicker = GetComponent<EmployeePicker>();
			areaPicker = GetComponent<AreaPicker>();
			equipmentPicker = GetComponent<EquipmentPicker>();
			
			ui = GetComponent<UserInterface>();
			// Every menu starts closed and the Investigate toggle starts disabled until Update
			// finds an incident.
			foreach (var toggle in RootMenuNames)
			{
				OpenRootMenu(toggle, false);
			}
			
			EnableInvestigation(false);
		}
		
		void Update()
		{
			bool invShow = Game.Incidents.Any(x=>x.Active && x.CanBeInvestigated);
			// Acts only when availability changes, not on every frame; losing the last incident
			// also collapses the incident toggle list to zero entries.
			if (invShow != investigateShown)
			{
				if (invShow)
				{
					EnableInvestigation(true);
				}
				else
				{
					EnableInvestigation(false);
					ui.Layout.ExpandWidgetTemplate("IncidentToggle", 0);
				}
			}
			investigateShown = invShow;
		}
		
		private void OnNewTurn()
		{
			var incidents = Game.Incidents.Where(x=>x.Active && x.CanBeInvestigated).ToArray();
			if (incidents.Length == 0)
			{
				return;
			}
			ui.Layout.ExpandWidgetTemplate("IncidentToggle", incidents.Length);
			for (int i = 0; i < incidents.Length; i++)
			{
				Incident incident = incidents[i];
				Toggle toggle = ui.GetWidget<Toggle>(string.Format("IncidentToggle[{0}]", i));
				toggle.Text = incident.Type.ToString() + string.Format(" ({0} {1})", Game.Config.IncidentInvestigationCosts[0], Game.Config.IncidentInvestigationCosts[0] == 1 ? "hour" : "hours");
				Rect r = toggle.LocalRect;
				// Stacks the toggles downward with a 6-unit gap, for example with height 20, index
				// 0 moves down 20 and index 1 moves down 46.
				toggle.LocalRect = r.WithOffset(0, (r.height+6)*-i - r.height);
				// The for-loop variable is shared across iterations, so the handler needs this
				// per-iteration copy to know its own index.
				int xindex = i;
				toggle.Changed += delegate (bool state)
				{
					if (state)
					{
						// Selecting one incident starts its investigation and clears every other
						// incident toggle.
						BeginIncidentInvestigation(incident, delegate{
							toggle.Visible = false;
						});
						for (int j = 0; j < incidents.Length; j++)
						{
							if (j != xindex)
							{
								ui.GetWidget<Toggle>(string.Format("IncidentToggle[{0}]", j)).State = false;
							}
						}
					}
				};
			}
		}
		
		void BeginIncidentInvestigation(Incident i, Action completion)
		{
			// On failure a popup is shown and the completion callback is not called, so the toggle
			// stays visible.
			if (!Game.TryInvestigateIncident(i))
			{
				ModalManager.GenericPopup.Show("${Not_Enough_Energy/Popup_Title}", "${Not_Enough_Energy/Popup_Text/Investigate}");
				return;
			}
			// With no revealed hazards the completion callback runs at once, which hides the
			// toggle, instead of opening the investigation modal.
			if (i.CurrentRevealedHazards.Count() == 0)
			{
				if (completion != null)
				{
					completion();
				}
				ModalManager.GenericPopup.Show("${No_More_Information/Popup_Title}", "${No_More_Information/Popup_Text}");
				return;
			}
			ModalManager.IncidentInvestigation.Show(i, completion);
		}
		
		public void OpenRootMenu(string which, bool open)
		{
			var t = ui.GetWidget<Toggle>(which + "Toggle");
			// If the toggle doesn't yet match the request, only its state is set. The menu is
			// shown or hidden only when the toggle already matches, as in the Changed handlers,
			// which pass the new state.
			if (open && !t.State)
			{
				t.State = true;
			}
			else if (open)
			{
				// Opening one menu switches off every other root toggle.
				foreach (var toggle in RootMenuNames.Where(x=>x!=which))
				{
					ui.GetWidget<Toggle>(toggle + "Toggle").State = false;
				}
				ui.GetWidget(which + "Menu").Visible = true;
			}
			else if (t.State)
			{
				t.State = false;
			}
			else
			{
				ui.GetWidget(which + "Menu").Visible = false;
			}
		}
		
		public void CloseRootMenus()
		{
			foreach (var toggle in RootMenuNames)
			{
				OpenRootMenu(toggle, false);
			}
		}
		
		private void CollectInfoToggle_Changed(bool state)
		{
			OpenRootMenu("CollectInfo", state);
			if (state) GetComponent<CollectInfoMenu>().ClearItems();
		}
		
		private void ObserveToggle_Changed(bool state)
		{
			OpenRootMenu("Observe", state);
			if (!state)
			{
				areaPicker.Activate(PlayerActionType.None, false);
				equipmentPicker.Activate(PlayerActionType.None, false);
			}
			else
			{
				 GetComponent<ObserveMenu>().ClearItems();
			}
		}
		
		private void InvolveEmployeesToggle_Changed(bool state)
		{
			OpenRootMenu("InvolveEmployees", state);
			employeePicker.Activate(state);
		}
		
		private void InvestigateToggle_Changed(bool state)
		{
			OpenRootMenu("Investigate", state);
		}
		
		private void EnableInvestigation(bool enable)
		{
			var t=ui.GetWidget<Toggle>("InvestigateToggle");
			t.Enabled = enable;
			// A disabled toggle is drawn as translucent grey.
			t.FGColor = enable ? Color.white : new Color(0.5f, 0.5f, 0.5f, 0.25f);
		}
	}
