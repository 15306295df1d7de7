/*
 * Shows the action popup for a selected HazardSource: Show fills the info rows through Populate
 * and lays out the allowed action items through EnableButtons. It chooses both by whether the
 * source carries GlobalDataSource, Employee or Equipment (anything else is handled as an Area) and
 * by Game.Config.PlayAsWorker. The source and the caller's handler are kept in fields so the click
 * handlers can act on them later. Actions and info collection go through Game.TryPerformAction and
 * show a modal whose close calls Refresh, which either ends a worker game at zero energy or calls
 * Show again so counts and buttons update. SeeHazards and Cancel hide the popup and report true or
 * false to the stored handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crucible;
using Crucible.Collections;
using Crucible.Extensions;
using Crucible.Localization;
using UnityEngine;
using Pair = Crucible.Collections.Pair<string>;


/// <summary>
/// The popup that comes up after you select something in the scene.
/// </summary>
public class ActionPopup : MonoBehaviour
{
    /// <summary>
    /// Public, but Awake overwrites it with the Game found in the scene.
    /// </summary>
    public Game Game;

    /// <summary>
    /// Stored by Show and called with true by SeeHazards or false by Cancel; Refresh passes it back
    /// into Show so a re-shown popup keeps the same caller.
    /// </summary>
    private Action<bool> buttonHandler;
    private Crucible.UI.UserInterface ui;

    /// <summary>
    /// Set at the start of each Show; the click handlers, the incident lookups and the
    /// HasSDS/HasManual calls all act on it.
    /// </summary>
    private HazardSource currentSource;

    /// <summary>
    /// Containers whose child objects are documents: SDSList children are matched by the source's
    /// GameObject name, ManualList children by the source's Label.
    /// </summary>
    public GameObject SDSList;
    public GameObject ManualList;

    /// <summary>
    /// Fixed sources used by the Records and Data buttons and by the global data source's info
    /// rows.
    /// </summary>
    public HazardSource CompanyRecords; // UGH
    public HazardSource OSHAData;

    private void Awake()
    {
        ui = GetComponent<Crucible.UI.UserInterface>();

        Game = FindObjectOfType(typeof(Game)) as Game;
    }

    // Set up null link handlers that match the items with those of the associated buttons.
	private void Start ()
    {
        // Each name needs both a "<name>Item" and a "<name>Button" widget; clicking the item row
        // forwards to the button's Click, so the whole row acts like the button.
        string[] bindings = new[]
            {
                "Talk", "Inspect", "Observe",
                "SDS", "Manual", "Records", "Data",
                "Investigate"
            };

        foreach (var binding in bindings)
        {
            var item = ui.GetWidget<Crucible.UI.Widgets.Button>(binding + "Item");
            var button = ui.GetWidget<Crucible.UI.Widgets.Button>(binding + "Button");

            item.Clicked += button.Click;
        }
	}

    public delegate void ButtonHandler();
    /// <summary>
    /// Adapter for callers that only care about confirmation: the handler runs only when the popup
    /// closes through SeeHazards (true), never on Cancel.
    /// </summary>
    public void Show(HazardSource source, ButtonHandler handler)
    {
        Show(source, ok =>
            {
                if (ok)
                {
                    handler();
                }
            });
    }

    public void Show(HazardSource source, Action<bool> handler)
    {
        // Set before anything else because the HasSDS/HasManual calls, EnableButtons and the
        // investigation check below all read currentSource.
        currentSource = source;

        var employee = source.GetComponent<Employee>();
        var equipment = source.GetComponent<Equipment>();
        var area = source.GetComponent<Area>();

        string[] buttons;

        // There are a billion index values to keep track of here; what comes up needs to match
        // up with the buttons you get to press.

        if (source.GetComponent<GlobalDataSource>() != null)
        {
            // Global source: two usage counts and no info rows (0), so no Information heading is
            // shown.
            Populate(new []
                     {
                         new Pair("OSHA Data", OSHAData.TimesUsed.ToString()),
                         new Pair("Company Records", CompanyRecords.TimesUsed.ToString()),
                     }, 0);

            buttons = new[] { "Data", "Records" };
        }

        else if (employee != null)
        {
            if (Game.Config.PlayAsWorker)
            {
                Populate(new []
                         {
                             new Pair("Talk", employee.TimesTalked.ToString()),
                         }, 0);

                buttons = new[] { "Talk" };
            }
            else
            {
                // Indexed by the cast RiskRating, so values 0, 1 and 2 map to Low, Medium and
                // High.
                var riskRating = new[] { "Low", "Medium", "High" };

                // Title and Relative Risk are info rows ahead of the Talk count, hence 2.
                Populate(new []
                         {
                             new Pair("Title", employee.Title),
                             new Pair("Relative Risk", riskRating[(int) employee.RiskRating]),
                             new Pair("Talk", employee.TimesTalked.ToString()),
                         }, 2);

                buttons = new[] { "Talk" };
            }
        }

        else if (equipment != null)
        {
            if (Game.Config.PlayAsWorker)
            {
                // Null entries for absent documents are filtered out, so the rows shrink when
                // there is no SDS or manual.
                Populate(new []
                         {
                             new Pair("Inspect", equipment.TimesInspected.ToString()),
                             new Pair("Observe", equipment.TimesObserved.ToString()),
                             
                             // as long as the source corresponds to an SDS or manual, report their status
                             
                             (HasSDS(currentSource) ? new Pair("SDS", GetSDSCount(source).ToString()) : null),
                             (HasManual(currentSource) ? new Pair("Manual", GetManualsCount(source).ToString()) : null),

                         }.Where(x => x != null).ToArray(), 0);

                // Same conditions as the rows above, so the SDS and Manual buttons appear exactly
                // when their count rows do.
                buttons = new[]
                          {
                              "Inspect", "Observe",
                              HasSDS(currentSource) ? "SDS" : null,
                              HasManual(currentSource) ? "Manual" : null
                               
                          }.Where(x => x != null).ToArray();
            }
            else
            {
                // Counts include only revealed, active hazards linked to this source, split by
                // Mitigated; with these two info rows numInfoLines is 2.
                Populate(new []
                         {
                             new Pair("Hazards In Hazard Log", Game.Hazards.Count(x => x.Revealed && x.Active && !x.Mitigated && x.LinkedSource == source).ToString()),
                             new Pair("Hazards Currently Fixed", Game.Hazards.Count(x => x.Revealed && x.Active && x.Mitigated && x.LinkedSource == source).ToString()),

                             new Pair("Inspect", equipment.TimesInspected.ToString()),
                             new Pair("Observe", equipment.TimesObserved.ToString()),
                             
                             // as long as the source corresponds to an SDS or manual, report their status
                             
                             (HasSDS(currentSource) ? new Pair("SDS", GetSDSCount(source).ToString()) : null),
                             (HasManual(currentSource) ? new Pair("Manual", GetManualsCount(source).ToString()) : null),

                         }.Where(x => x != null).ToArray(), 2);

                buttons = new[]
                          {
                              "Inspect", "Observe",
                              HasSDS(currentSource) ? "SDS" : null,
                              HasManual(currentSource) ? "Manual" : null
                               
                          }.Where(x => x != null).ToArray();
            }
        }

        else
        {
            // Any source without the three components checked above is read as an Area here.
            if (Game.Config.PlayAsWorker)
            {
                Populate(new[]
                         {
                             new Pair("Inspect", area.TimesInspected.ToString()),
                         }, 0);

                buttons = new[] { "Inspect" };
            }

            else
            {
                Populate(new[]
                         {
                             new Pair("Hazards In Hazard Log",
                                      Game.Hazards.Count<Hazard>(
                                          x => x.Revealed && x.Active && !x.Mitigated && x.LinkedSource == source).ToString()),
                             new Pair("Hazards Currently Fixed",
                                      Game.Hazards.Count(
                                          x => x.Revealed && x.Active && x.Mitigated && x.LinkedSource == source)
                                          .ToString()),
                             new Pair("Inspect", area.TimesInspected.ToString()),
                         }, 2);

                buttons = new[] { "Inspect" };
            }
        }

        // An investigable incident caused at this source puts Investigate first; EnableButtons
        // stacks items in list order, so it lands at the top.
        if (Game.Incidents.Any(i => i.CanBeInvestigated && i.Cause.LinkedSource == currentSource))
        {
            buttons = new[] { "Investigate" }.Concat(buttons).ToArray();
        }


        EnableButtons(buttons);

        #region Text

        // The body text widget is set empty on every Show.
        string text = string.Empty;

        #endregion

        ui.GetWidget("Frame").Text = source.Label;
        // Falls back to the config placeholder when the source has no popup image.
        ui.GetWidget<Crucible.UI.Widgets.Image>("Image").Texture = source.PopupImage != null ? source.PopupImage : Game.Config.PlaceholderTexture;
        ui.GetWidget("Text").Text = text;

        // The handler is stored and the UI enabled only after every widget has been filled.
        buttonHandler = handler;
        ui.enabled = true;
    }

    /// <summary>
    /// Shows the Information heading whenever there is at least one info row.
    /// </summary>
    void Populate(IEnumerable<Pair> lines, int numInfoLines)
    {
        Populate(lines, numInfoLines, (numInfoLines > 0));
    }

    /// <summary>
    /// Fills rows Line1 to Line7 from the pairs in order; when there are info rows, the row where
    /// ToolCountLabel sits is hidden and skipped. Example for a non-worker viewing an employee:
    /// three pairs, numInfoLines 2 plus the heading makes 3, so ToolCountLabel goes to top+69, rows
    /// 1 and 2 hold Title and Relative Risk, row 3 is hidden, row 4 holds Talk and rows 5 to 7 get
    /// empty text.
    /// </summary>
    void Populate(IEnumerable<Pair> lines, int numInfoLines, bool withInfoHeading)
    {
        // start off with a clear slate as far as these go

        var topWidget = ui.GetWidget("Line0L");
        var actionCountWidget = ui.GetWidget("ToolCountLabel");

        // Row 0 is never filled; its top is the anchor for the heading and every other row.
        ui.GetWidget("Line0L").Visible = false;
        ui.GetWidget("Line0R").Visible = false;

        // Null until the first call that needs a heading; that call clones ToolCountLabel into it,
        // and later calls only toggle its visibility.
        var infoHeadingWidget = ui.GetWidget("InfoLabel", false);

        if (withInfoHeading)
        {
            if (infoHeadingWidget == null)
            {
                infoHeadingWidget = ui.GetWidget("ToolCountLabel").Clone();
                infoHeadingWidget.Name = "InfoLabel";
                infoHeadingWidget.LocalRect = infoHeadingWidget.LocalRect.WithTop(topWidget.LocalRect.yMin);

                infoHeadingWidget.Text = "Information";

                ui.GetWidget("ToolCountLabel").Parent.AddChild(infoHeadingWidget);
            }
            else
            {
                infoHeadingWidget.Visible = true;
            }
        }
        else if (infoHeadingWidget != null)
        {
            infoHeadingWidget.Visible = false;
        }
        

        // The heading takes one row, so it pushes the action label down by one line.
        numInfoLines += (withInfoHeading ? 1 : 0);

        // Rows are 23 units apart; with numInfoLines 0 and no heading, ToolCountLabel stays on row
        // 0.
        actionCountWidget.LocalRect = actionCountWidget.LocalRect.WithTop(
            topWidget.LocalRect.yMin + numInfoLines * /*LineHeight*/23);

        var anEmptyPair = new Pair(string.Empty, string.Empty);

        for (int i = 1; i < 8; i++)
        {
            var leftWidget = ui.GetWidget("Line" + i + "L");
            var rightWidget = ui.GetWidget("Line" + i + "R");

            // Once the pairs run out, remaining rows get empty strings so no old text stays
            // behind.
            var pair = lines.FirstOrDefault() ?? anEmptyPair;

            // The row under ToolCountLabel consumes no pair, so the next pair goes to the
            // following row.
            if (i == numInfoLines)
            {
                leftWidget.Visible = false;
                rightWidget.Visible = false;
            }
            else
            {
                leftWidget.LocalRect = leftWidget.LocalRect.WithTop(topWidget.LocalRect.yMin + i * /*LineHeight*/ 23);
                rightWidget.LocalRect = rightWidget.LocalRect.WithTop(topWidget.LocalRect.yMin + i * /*LineHeight*/ 23);

                // The pair list advances only here, so the hidden row never swallows a pair.
                lines = lines.Skip(1);

                leftWidget.Text = pair.First;
                rightWidget.Text = pair.Second;
            }
        }
    }

    /// <summary>
    /// Hides every action item not named, then stacks the named ones from the topmost item slot in
    /// the order given, 4 units apart, fills each label from its localized template and cost, and
    /// resizes Frame and Separator to fit. Every name passed must be a key of costs below and have
    /// a "&lt;name&gt;Item" widget.
    /// </summary>
    void EnableButtons(IEnumerable<string> names)
    {
        // If several incidents qualify, the label keeps the last one's type.
        foreach (var i in Game.Incidents.Where(i => i.CanBeInvestigated && i.Cause.LinkedSource == currentSource))
        {
            ui.GetWidget("InjuryTypeLabel").Text = "[font size=14]" + i.Type;
        }

        var bindings = new[]
        {
            "Talk", "Observe", "Inspect",
            "SDS", "Manual",
            "Records", "Data",
            "Investigate"
        };

        // Costs shown on the items; the four info buttons share the CollectInfo cost, and
        // Investigate uses the first qualifying incident's NextEnergyCost, or 0 when none
        // qualifies.
        var costs = new Dictionary<string, int>
                    {
                        { "Talk", PlayerActionType.InvolveEmployee.GetCost() },
                        { "Observe", PlayerActionType.ObserveOperation.GetCost() },
                        { "Inspect", PlayerActionType.VisualInspection.GetCost() },
                        { "SDS", PlayerActionType.CollectInfo.GetCost() },
                        { "Manual", PlayerActionType.CollectInfo.GetCost() },
                        { "Records", PlayerActionType.CollectInfo.GetCost() },
                        { "Data", PlayerActionType.CollectInfo.GetCost() },
                        {
                            "Investigate",
                            Game.Incidents.Where(i => i.CanBeInvestigated &&
                                                      i.Cause.LinkedSource == currentSource)
                                .Select(i => i.NextEnergyCost)
                                .FirstOrDefault()
                        }
                    };

        // Starts huge so the loop finds the smallest yMin, the topmost slot, across all eight
        // items whether shown or not.
        float pos = 1e10f;

        foreach (var binding in bindings)
        {
            var widget = ui.GetWidget(binding + "Item");

            if (widget.LocalRect.yMin < pos)
            {
                pos = widget.LocalRect.yMin;
            }

            if (!names.Contains(binding))
            {
                widget.Visible = false;
            }
        }

        foreach (var name in names)
        {
            var widget = ui.GetWidget(name + "Item");
            widget.Visible = true;

            widget.LocalRect = widget.LocalRect.WithTop(pos);
            // For example, items 40 high starting at 100 land at 100, 144 and 188, leaving pos at
            // 232.
            pos += (widget.LocalRect.height + 4);

            var cost = costs[name];

            string fmt = string.Empty;

            try
            {
                // The translated template is a format string: {0} takes the cost and {1} takes "s"
                // unless the cost is 1; the filled text is translated once more.
                widget.Descendents.OfType<Crucible.UI.Widgets.Label>().First().Text =
                    Localizer.Translate(string.Format(
                                            fmt = Localizer.Translate(Localizer.Translate("${Action_Popup/Action_Text/" + name + "}")),
                                            cost, cost == 1 ? string.Empty : "s"));
            }
            catch (Exception)
            {
                // A template that fails to format is only logged with its text, and that label
                // keeps whatever text it had.
                Debug.Log("Attempt to format " + fmt);
            }
        }

        var bar = ui.GetWidget("Frame");
        // Frame grows with the stacked items but never below 540, and the separator stays 147
        // shorter; pos 500 gives a frame of 590 and a separator of 443.
        bar.LocalRect = bar.LocalRect.WithHeight(Mathf.Max(540, pos + 90));

        var separator = ui.GetWidget("Separator");
        separator.LocalRect = separator.LocalRect.WithHeight(bar.LocalRect.height - 147);
    }

    void InvestigateButton_Clicked()
    {
        // The popup is hidden before the lookup, so when no incident qualifies it just closes
        // without calling the handler.
        ui.enabled = false;

        var incident = Game.Incidents.Where(i => i.CanBeInvestigated &&
                                                     i.Cause.LinkedSource == currentSource)
            .FirstOrDefault();

        if (incident == null)
        {
            return;
        }

        BeginIncidentInvestigation(incident);
    }

    /// <summary>
    /// A false TryInvestigateIncident is reported as too little energy; an incident with no
    /// revealed hazards gets a no-more-information message instead of the investigation modal. This
    /// path never calls Refresh, so the popup stays hidden afterwards.
    /// </summary>
    void BeginIncidentInvestigation(Incident i)
    {
        if (!Game.TryInvestigateIncident(i))
        {
            ModalManager.GenericPopup.Show("${Not_Enough_Energy/Popup_Title}", "${Not_Enough_Energy/Popup_Text/Investigate}");
            return;
        }

        if (i.CurrentRevealedHazards.Count() == 0)
        {
            ModalManager.GenericPopup.Show("${No_More_Information/Popup_Title}", "${No_More_Information/Popup_Text}");
        }
        else
        {
            ModalManager.IncidentInvestigation.Show(i, () => { });
        }
    }

    /// <summary>
    /// The same Observe button maps to ObserveArea for areas and ObserveOperation for anything
    /// else; Inspect below splits the same way.
    /// </summary>
    void ObserveButton_Clicked()
    {
        Area a = currentSource.GetComponent<Area>();

        if (a != null)
        {
            TryPerformAction(PlayerActionType.ObserveArea);
        }
        else
        {
            TryPerformAction(PlayerActionType.ObserveOperation);
        }
    }

    void TalkButton_Clicked()
    {
        TryPerformAction(PlayerActionType.InvolveEmployee);
    }

    void InspectButton_Clicked()
    {
        var area = currentSource.GetComponent<Area>();

        if (area != null)
        {
            TryPerformAction(PlayerActionType.InspectArea);
        }
        else
        {
            TryPerformAction(PlayerActionType.VisualInspection);
        }
    }

    /// <summary>
    /// True only when a matching SDS document exists and has at least one active hazard; a document
    /// whose hazards are all inactive counts as absent.
    /// </summary>
    bool HasSDS(HazardSource source)
    {
        var possible = SDSList.transform.Find(source.name);
        return possible != null && possible.GetComponent<HazardSource>().Hazards.Any(h => h.Active);
    }

    /// <summary>
    /// Same as HasSDS, but matches ManualList children by Label instead of GameObject name.
    /// </summary>
    bool HasManual(HazardSource source)
    {
        var possible = ManualList.transform.Find(source.Label);
        return possible != null && possible.GetComponent<HazardSource>().Hazards.Any(h => h.Active);
    }

    /// <summary>
    /// Usage count of the matched document, or 0 when none matches; unlike HasSDS it ignores
    /// whether hazards are active.
    /// </summary>
    int GetSDSCount(HazardSource source)
    {
        var possible = SDSList.transform.Find(source.name);

        if (possible == null)
        {
            return 0;
        }

        return possible.GetComponent<HazardSource>().TimesUsed;
    }

    int GetManualsCount(HazardSource source)
    {
        var possible = ManualList.transform.Find(source.Label);

        if (possible == null)
        {
            return 0;
        }

        return possible.GetComponent<HazardSource>().TimesUsed;
    }

    /// <summary>
    /// Collects from the matching SDS document, falling back to the selected source itself when
    /// none is found.
    /// </summary>
    void SDSButton_Clicked()
    {
        var possible = SDSList.transform.Find(currentSource.name);

        if (possible == null)
        {
            TryCollectInfo(currentSource);
        }
        else
        {
            var target = possible.GetComponent<HazardSource>();
            TryCollectInfo(target);
        }
    }

    void ManualButton_Clicked()
    {
        var possible = ManualList.transform.Find(currentSource.Label);

        if (possible == null)
        {
            TryCollectInfo(currentSource);
        }
        else
        {
            var target = possible.GetComponent<HazardSource>();
            TryCollectInfo(target);
        }
    }

    void DataButton_Clicked()
    {
        TryCollectInfo(OSHAData);
    }

    void RecordsButton_Clicked()
    {
        TryCollectInfo(CompanyRecords);
    }

    /// <summary>
    /// False means too little energy, an empty discovery array means nothing is left to find, and
    /// otherwise the discovery modal opens; each path calls Refresh when its modal closes so the
    /// popup redraws with new counts.
    /// </summary>
    void TryPerformAction(PlayerActionType action)
    {
        var g = GameObjectExtensions.FindObjectOfType<Game>();
        Hazard[] discovery;

        if (!g.TryPerformAction(action, currentSource, out discovery))
        {
            ModalManager.GenericPopup.Show("${Not_Enough_Energy/Popup_Title}", "${Not_Enough_Energy/Popup_Text/Action}",
                                           Refresh);
        }
        else if (discovery.Length == 0)
        {
            ModalManager.GenericPopup.Show("${No_More_Hazards/Popup_Title}", "${No_More_Hazards/Popup_Text/Action}", Refresh);
        }
        else
        {
            ModalManager.HazardDiscovery.Show(action, currentSource, discovery);
            ModalManager.HazardDiscovery.OnNextClose(Refresh);
        }
    }

    /// <summary>
    /// Same flow as TryPerformAction, but it always uses CollectInfo and targets the given document
    /// instead of currentSource.
    /// </summary>
    void TryCollectInfo(HazardSource target)
    {
        var g = GameObjectExtensions.FindObjectOfType<Game>();
        Hazard[] discovery;
        if (!g.TryPerformAction(PlayerActionType.CollectInfo, target, out discovery))
        {
            ModalManager.GenericPopup.Show("${Not_Enough_Energy/Popup_Title}", "${Not_Enough_Energy/Popup_Text/Action}", Refresh);
        }
        else if (discovery.Length == 0)
        {
            ModalManager.GenericPopup.Show("${No_More_Hazards/Popup_Title}", "${No_More_Hazards/Popup_Text/Action}", Refresh);
        }
        else
        {
            ModalManager.HazardDiscovery.Show(PlayerActionType.CollectInfo, target, discovery);
            ModalManager.HazardDiscovery.OnNextClose(Refresh);
        }
    }

    /// <summary>
    /// Ends a worker game when energy is exactly 0 and no discovery modal is still open; the
    /// game-over text gets StartingMaxEnergy as {0}, and closing it shows the worker results.
    /// Returning true keeps Refresh from reopening the popup.
    /// </summary>
    bool CheckForPlayAsWorkerEndOfGame()
    {
        var game = GameObjectExtensions.FindObjectOfType<Game>();

        if (game.Config.PlayAsWorker && game.Player.Energy == 0 && !ModalManager.HazardDiscovery.Visible())
        {
            ui.enabled = false;

            var r = GameObjectExtensions.FindObjectOfType<GameResultsWorker>();

            ModalManager.GenericPopup.Show("${Game_Over/Popup_Title}",
                                           string.Format(Localizer.Translate("${Game_Over/Worker_Popup_Text}"),
                                                         this.Game.Config.StartingMaxEnergy), () => { r.Show(); });

            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs after each action modal closes; Show with the stored source and handler rebuilds rows,
    /// buttons and costs.
    /// </summary>
    void Refresh()
    {
        if (!CheckForPlayAsWorkerEndOfGame())
        {
            Show(currentSource, buttonHandler);
        }
    }

    void SeeHazardsButton_Clicked()
    {
        // Hidden before the handler runs, so the handler sees the popup already closed.
        ui.enabled = false;

        if (buttonHandler != null)
        {
            buttonHandler(true);
        }
    }

    void CancelButton_Clicked()
    {
        ui.enabled = false;

        if (buttonHandler != null)
        {
            buttonHandler(false);
        }
    }
}
