using System;
using System.Collections.Generic;

using UnityEngine;

using Crucible.Extensions;
using Crucible.UI;

/// <summary>
/// Reaches the scene's popups, dims the screen behind them (its own UI, the backdrop), and shows the
/// incident and employee reports the game raises, one after another.
/// </summary>
public class ModalManager : MonoBehaviour
{
	static ModalManager instance;
	static ActionPopup actionPopup;
	static GenericPopup genericPopup;
	static TurnReport turnReport;
	static HazardDiscovery hazardDiscovery;
	static IncidentInvestigation incidentInvestigation;
	static MitigationPopup mitigationPopup;

	public static ActionPopup ActionPopup { get { return find(ref actionPopup); } }
	public static GenericPopup GenericPopup { get { return find(ref genericPopup); } }
	public static TurnReport TurnReport { get { return find(ref turnReport); } }
	public static HazardDiscovery HazardDiscovery { get { return find(ref hazardDiscovery); } }
	public static IncidentInvestigation IncidentInvestigation { get { return find(ref incidentInvestigation); } }
	public static MitigationPopup MitigationPopup { get { return find(ref mitigationPopup); } }

	UserInterface ui;
	Queue<Action> reports = new Queue<Action>();
	bool reportShowing;

	void Awake()
	{
		ui = GetComponent<UserInterface>();

		Game game = GameObjectExtensions.FindObjectOfType<Game>();
		if (game == null)
			return;

		game.IncidentReported += incident =>
			queueReport(() => GameObjectExtensions.FindObjectOfType<IncidentReport>().Show(incident, showNextReport));
		game.HazardReportedByEmployee += (employee, hazard) =>
			queueReport(() => GameObjectExtensions.FindObjectOfType<EmployeeReport>().Show(employee, hazard, showNextReport));
	}

	public static void ShowBackdrop(bool show)
	{
		find(ref instance).ui.enabled = show;
	}

	// the cached popup is dropped with its level (a destroyed object compares equal to null)
	static T find<T>(ref T cached) where T : MonoBehaviour
	{
		if (cached == null)
			cached = GameObjectExtensions.FindObjectOfType<T>();
		return cached;
	}

	void queueReport(Action show)
	{
		reports.Enqueue(show);
		if (!reportShowing)
			showNextReport();
	}

	// each report's OK shows the next one
	void showNextReport()
	{
		reportShowing = reports.Count > 0;
		if (reportShowing)
			reports.Dequeue()();
	}
}
