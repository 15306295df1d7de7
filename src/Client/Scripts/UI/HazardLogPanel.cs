/*
 * Shows the revealed, active, unmitigated hazards in a sliding panel, where the player can sort
 * them by column, select one and pick a mitigation for it. Start connects game events and
 * column-heading clicks to UpdateLog, which rebuilds every row, the count, the scroll height and
 * the detail pane from Game.Hazards on each call. UpdateLog reads the current and previous sort
 * comparers and currentSelection from fields. Open and Close move the frame with the SlidePanel
 * coroutine. A hazard revealed while the panel is closed makes LogToggle pulse until the panel
 * opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using Crucible;
using Crucible.Collections;
using Crucible.Extensions;
using Crucible.UI;
using Widgets = Crucible.UI.Widgets;
using Crucible.UI.Widgets;
using Crucible.Localization;

#pragma warning disable 0618
public class HazardLogPanel : MonoBehaviour
{
    public Game Game;
    public MitigationSelect MitigationSelect;
    public HazardDisplay HazardDisplay;
    /// <summary>
    /// Each icon is indexed by a 1-based rating minus one, so NumericIcons[0] shows rating 1;
    /// UpdateLog needs Severity and Exposure to fall within 1..NumericIcons.Length.
    /// </summary>
    public Texture[] NumericIcons;

    /// <summary>
    /// OddRowColor goes on rows at indices 0, 2, 4 (the first, third and fifth rows) and
    /// EvenRowColor on the others.
    /// </summary>
    public Color OddRowColor = Color.white;
    public Color EvenRowColor = Color.white;
    /// <summary>
    /// Tints the selected row's selector and is the peak color of the LogToggle pulse.
    /// </summary>
    public Color HighlightColor = new Color(0.3f, 0.8f, 1.0f, 0.3f);

    private UserInterface ui;
    private Widget frame;

    /// <summary>
    /// True between Open and Close; while it is false, a newly revealed hazard starts the toggle
    /// pulse.
    /// </summary>
    private bool isOpen;

    /// <summary>
    /// Adapts a comparison delegate to IComparer so it can be passed to OrderBy and
    /// OrderByDescending; the implicit conversion lets the sortFields delegates be assigned
    /// straight to sortFunction.
    /// </summary>
    private class HazardComparer : IComparer<Hazard>
    {
        Func<Hazard, Hazard, int> func;

        public HazardComparer(Func<Hazard, Hazard, int> f)
        {
            func = f;
        }

        public int Compare(Hazard a, Hazard b)
        {
            return func(a, b);
        }

        public static implicit operator HazardComparer(Func<Hazard, Hazard, int> f)
        {
            return new HazardComparer(f);
        }
    }

    /// <summary>
    /// Keys name the sortable columns and also form the widget names "&lt;Key&gt;Heading" and
    /// "&lt;Key&gt;SortArrow" that Start looks up. Type and Location compare localized text, while
    /// Severity and Exposure compare their own values.
    /// </summary>
    private static Dictionary<string, Func<Hazard, Hazard, int>> sortFields =
        new Dictionary<string, Func<Hazard, Hazard, int>>() {
            { "Type", (a, b) => a.Type.ToLocalizedString().CompareTo(b.Type.ToLocalizedString()) },
            { "Location", (a, b) => Localizer.Translate(a.FullLocation).CompareTo(Localizer.Translate(b.FullLocation)) },
            { "Severity", (a, b) => a.Severity.CompareTo(b.Severity) },
            { "Exposure", (a, b) => a.Exposure.CompareTo(b.Exposure) }
        };

    /// <summary>
    /// Null until the first heading click, so the list first appears in Game.Hazards order.
    /// </summary>
    private string sortField = null;
    private HazardComparer sortFunction = null;
    private bool sortAscending;

    /// <summary>
    /// Comparer and direction in force before the latest click, which UpdateLog applies first as
    /// the tie-breaking order. Only one earlier level is kept, so any remaining ties fall back to
    /// Game.Hazards order.
    /// </summary>
    private HazardComparer lastSortFunction;
    private bool lastSortAscending;

    /// <summary>
    /// The hazard shown in the detail pane, or null to show NoSelection.
    /// </summary>
    private Hazard currentSelection = null;

    /// <summary>
    /// Each selection change redraws the whole panel through UpdateLog.
    /// </summary>
    private void ClearSelection()
    {
        currentSelection = null;
        UpdateLog(false);
    }

    private void ChangeSelection(Hazard h)
    {
        currentSelection = h;
        UpdateLog(false);
    }

    // Use this for initialization
    private void Start()
    {
        // Game is looked up at start, which replaces any value assigned in the inspector.
        Game = FindObjectOfType(typeof(Game)) as Game;
        ui = GetComponent<UserInterface>();
        frame = ui.GetWidget("Frame");
        // -40 is the closed position that Close slides back to; Open moves the frame to -552.
        frame.LocalRect = frame.LocalRect.WithPosition(
            frame.LocalRect.x,
            -40
            );
        // Only a reveal passes true, which can start the toggle pulse; mitigations and new turns
        // just redraw.
        Game.HazardRevealed += (h) => { UpdateLog(true); };
        Game.HazardMitigated += (h) => { UpdateLog(false); };
        Game.TurnStarted += () => { UpdateLog(false); };
        UpdateLog(false);

        // Select is lazy, so the arrow widgets are looked up again on each click when the handler
        // hides them all.
        var allArrows = sortFields.Select(x => ui.GetWidget<Widgets.Toggle>(x.Key + "SortArrow"));
        foreach (var sortField in sortFields) {
            var name = sortField.Key;
            var comparer = sortField.Value;
            var button = ui.GetWidget<Widgets.Button>(name + "Heading");
            var arrow = ui.GetWidget<Widgets.Toggle>(name + "SortArrow");
            // Each click hides all arrows and shows only this column's arrow, with State matching
            // the new direction.
            var handler = new Widgets.Button.ClickedEventHandler(() =>
            {
                // The outgoing order becomes the secondary order for ties.
                lastSortFunction = sortFunction;
                lastSortAscending = sortAscending;
                // A different column starts descending, and clicking the same column again flips
                // it. For example, clicking Severity twice gives descending then ascending, and a
                // following Exposure click gives descending again.
                sortAscending = (this.sortField == name) && !sortAscending;
                this.sortField = name;
                foreach (var x in allArrows) x.Visible = false;
                arrow.State = sortAscending;
                arrow.Visible = true;
                sortFunction = comparer;
                UpdateLog(false);
            });
            // Heading and arrow both run the same handler.
            button.Clicked += () => { handler(); };
            arrow.Clicked += () => { handler(); };
        }
        // Clears the selection and redraws a second time, now that the sort handlers are in place.
        ClearSelection();

        // In worker mode the hint and the mitigation option template are hidden, and UpdateLog
        // builds no mitigation options.
        if (Game.Config.PlayAsWorker) {
            ui.GetWidget("HintText").Visible = false;
            ui.GetWidget("MitigationOption").Visible = false;
        }
    }

    /// <summary>
    /// Rebuilds the whole panel from Game.Hazards. added is true only for a hazard reveal, and then
    /// the toggle is highlighted if the panel is closed.
    /// </summary>
    private void UpdateLog(bool added)
    {
        if (added && !isOpen)
            HighlightToggle(true);

        var hazards = Game.Hazards
            .Where(h => h.Revealed && h.Active && !h.Mitigated)
            .ToArray();

        // Sort the hazards according to the selected column, if any.
        if (sortFunction != null) {
            var sorted = hazards;
            // Sort by the previous column first so that ties keep that order.
            if (lastSortFunction != null) {
                if (lastSortAscending)
                    sorted = sorted.OrderBy(x => x, lastSortFunction).ToArray();
                else
                    sorted = sorted.OrderByDescending(x => x, lastSortFunction).ToArray();
            }
            // LINQ ordering is stable, so the primary sort keeps the secondary order among equal
            // keys.
            if (sortAscending)
                hazards = sorted.OrderBy(x => x, sortFunction).ToArray();
            else
                hazards = sorted.OrderByDescending(x => x, sortFunction).ToArray();
        }

        var count = hazards.Length;

        ui.GetWidget("HazardCount").Text = count.ToString();

        // Deselect if the selected Hazard is no longer globally detected
        if (currentSelection != null && !hazards.Contains(currentSelection))
        {
            // ClearSelection calls UpdateLog again, which redraws with no selection; this call
            // then carries on with currentSelection already null.
            ClearSelection();
        }

        // Makes count copies of the EntryRow template, addressed as EntryRow[0], EntryRow[1] and
        // so on.
        ui.Layout.ExpandWidgetTemplate("EntryRow", count);
        for (int i = 0; i < count; i++)
        {
            var h = hazards[i];
            var suffix = string.Format("[{0}]", i);
            // Builds child widget names such as EntryType[2] for row 2.
            Func<string, string> id = x => "Entry" + x + suffix;
            var row = ui.GetWidget("EntryRow" + suffix);
            // Stacks the rows by index, so row 3 moves down by three row heights.
            row.LocalRect = row.LocalRect.WithOffset(0, i * row.LocalRect.height);
            row.BGColor = ((i & 1) == 0) ? OddRowColor : EvenRowColor;
            ui.GetWidget(id("Type")).Text = h.Type.ToLocalizedString();
            ui.GetWidget(id("Location")).Text = h.FullLocation;
            // Rating 1 maps to NumericIcons[0] and rating 3 to NumericIcons[2].
            ui.GetWidget<Image>(id("Severity")).Texture = NumericIcons[((int)h.Severity) - 1];
            ui.GetWidget<Image>(id("Exposure")).Texture = NumericIcons[((int)h.Exposure) - 1];
            var selector = ui.GetWidget<Button>(id("Selector"));
            // The closure captures the hazard h declared inside the loop, so each row selects its
            // own hazard.
            selector.Clicked += () => ChangeSelection(h);
            if (h == currentSelection)
                selector.BGColor = HighlightColor;
        }
        var scrollView = ui.GetWidget<ScrollView>("HazardList");
        // The scrollable area is count rows tall, measured from the template row; five rows of
        // height 20 give 100.
        scrollView.ViewRect = scrollView.ViewRect.WithSize(
            scrollView.ViewRect.width, 
            count * ui.GetWidget("EntryRow").LocalRect.height
            );

        if (currentSelection == null)
        {
            ui.GetWidget("NoSelection").Visible = true;
            ui.GetWidget("SelectionData").Visible = false;
        }
        else
        {
            ui.GetWidget("NoSelection").Visible = false;
            ui.GetWidget("SelectionData").Visible = true;
            var h = currentSelection;
            var placeholder = ui.GetWidget("HazardPlaceholder");
            placeholder.RemoveAllChildren();
            // The detail pane gets a fresh HazardDisplay on every redraw, replacing the previous
            // one.
            placeholder.AddChild(HazardDisplay.Create(h));

            // Fill in the Mitigation data
            var mits = new[] {
                new Pair<string, Hazard.MitigationData>("PPE", h.PPEMitigation),
                new Pair<string, Hazard.MitigationData>("Administrative", h.AdministrativeMitigation),
                new Pair<string, Hazard.MitigationData>("Engineering", h.EngineeringMitigation),
                new Pair<string, Hazard.MitigationData>("Substitution", h.SubstitutionMitigation),
                new Pair<string, Hazard.MitigationData>("Fix", h.GenericMitigation)
            };

            if (!Game.Config.PlayAsWorker)
            {
                // Only available mitigations get an option button, kept in the fixed order PPE,
                // Administrative, Engineering, Substitution, Fix.
                var available = mits.Where(p => p.Second.Available).ToArray();

                ui.Layout.ExpandWidgetTemplate("MitigationOption", available.Length);
                // onlyGeneric is true when the single available option is GenericMitigation; the
                // button then drops its Apply and Controls labels and the hint offers a plain fix.
                var onlyGeneric = ((available.Length == 1)
                    && (available[0].Second == h.GenericMitigation));

                for (int i = 0; i < available.Length; i++)
                {
                    var mitItemName = available[i].First;
                    var mit = available[i].Second;
                    var suffix = "[" + i + "]";
                    var button = ui.GetWidget<Button>("MitigationOption" + suffix);
                    // Options stack with a 6-unit gap, so option 2 sits two button heights plus 12
                    // below option 0.
                    button.LocalRect = button.LocalRect.WithOffset(0, (button.LocalRect.height + 6) * i);
                    ui.GetWidget("MitigationType" + suffix).Text = mitItemName;
                    // Currency format with no decimal places.
                    ui.GetWidget("MitigationCashCost" + suffix).Text =
                        String.Format("{0:C0}", mit.CashCost);
                    // The doubled braces leave a literal ${energy_label} for Localizer.Translate,
                    // and the s is added unless the cost is 1. A cost of 2 becomes "2
                    // ${energy_label}s" before translation.
                    ui.GetWidget("MitigationAPCost" + suffix).Text =
                        Localizer.Translate(String.Format("{0} ${{energy_label}}{1}", mit.EnergyCost,
                        mit.EnergyCost == 1 ? string.Empty : "s"));
                    // The low end of the range is kept at 1 or more: Duration 3,
                    // NegativeDurationVariance 4 and PositiveDurationVariance 1 give "Lasts 1-4".
                    ui.GetWidget("MitigationDuration" + suffix).Text = String.Format("Lasts {0}-{1} ${{turn_label}}s", Mathf.Max(1, mit.Duration - mit.NegativeDurationVariance), mit.Duration + mit.PositiveDurationVariance);

                    if (onlyGeneric)
                    {
                        ui.GetWidget("ApplyText" + suffix).Text = string.Empty;
                        ui.GetWidget("HintText").Text = "Click the button below if you want to fix this hazard now.";
                        ui.GetWidget("ControlsText" + suffix).Text = string.Empty;
                    }
                    else
                    {
                        ui.GetWidget("ApplyText" + suffix).Text = "Apply";
                        ui.GetWidget("HintText").Text = "Apply a type of control below to fix this hazard.";
                        ui.GetWidget("ControlsText" + suffix).Text = "Controls";
                    }

                    button.Clicked += () =>
                    {
                        // When TryMitigateHazard returns false, the not-enough-energy popup
                        // appears and no mitigation popup follows. On success, the mitigation
                        // popup shows the hazard and the chosen option.
                        bool success = Game.TryMitigateHazard(h, mit);
                        if (success == false)
                        {
                            ModalManager.GenericPopup.Show(
                                "${Not_Enough_Energy/Popup_Title}",
                                "${Not_Enough_Energy/Popup_Text/Mitigate}"
                                );
                            return;
                        }

                        ModalManager.MitigationPopup.Show(h, mit);
                    };
                }
            }
        }


    }

    private void MitigateHazard(Hazard h)
    {
        MitigationSelect.Show(h);
    }

    /// <summary>
    /// Stops any running slide, then opens or closes the panel to match the toggle state.
    /// </summary>
    private void LogToggle_Changed(bool state)
    {
        if (slideTask != null)
            slideTask.Stop();
        if (state)
            Open();
        else
            Close();
    }

    /// <summary>
    /// In the web player this opens the configured help URL through JavaScript. On Windows it opens
    /// manual.html by relative path, and elsewhere it opens manual.html under Application.dataPath
    /// as a file: URL and logs that URL.
    /// </summary>
    private void HelpButton_Clicked()
    {
        var manual = Game.Config.HazardLogHelpURL;
        if (Application.isWebPlayer)
        {
            Application.ExternalEval(string.Format("window.open('{0}')", manual));
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            manual = "manual.html";
            Application.OpenURL(manual);
        }
        else
        {
            manual = "manual.html";
            Application.OpenURL("file:" + Application.dataPath + "/" + manual);
            Debug.Log("Trying to open: " + "file:" + Application.dataPath + "/" + manual);
        }
    }

    /// <summary>
    /// Stopping the current slide first keeps two slides from moving the frame at once; the new
    /// slide starts from wherever the frame is.
    /// </summary>
    public void Open()
    {
        if (slideTask != null)
            slideTask.Stop();
        slideTask = new Task(SlidePanel(-40 - 512));
        isOpen = true;

        Widgets.Toggle toggle = ui.GetWidget<Widgets.Toggle>("LogToggle");
        // The toggle is set only when it differs, which keeps it in step when Open is called from
        // code.
        if (!toggle.State)
            toggle.State = true;
        // Opening the panel ends the new-hazard pulse.
        HighlightToggle(false);
    }

    public void Close()
    {
        if (slideTask != null)
            slideTask.Stop();
        slideTask = new Task(SlidePanel(-40));
        isOpen = false;

        Widgets.Toggle toggle = ui.GetWidget<Widgets.Toggle>("LogToggle");
        if (toggle.State)
            toggle.State = false;
    }
    
    /// <summary>
    /// Running slide and pulse tasks, kept so that later calls can stop them.
    /// </summary>
    Task slideTask;
    Task highlightTask;

    /// <summary>
    /// Moves the frame from its current y to newY over 0.15 seconds with a quadratic ease-in; at t
    /// = 0.075 the frame has covered a quarter of the distance.
    /// </summary>
    IEnumerator SlidePanel(float newY)
    {
        var panel = frame;
        var y0 = panel.LocalRect.y;

        var t0 = Time.time;
        while (true)
        {
            var t = Time.time - t0;
            if (t > 0.15f) break;
            var y = y0 + (newY - y0) * (t * t / 0.15f / 0.15f);
            panel.LocalRect = panel.LocalRect.WithPosition(panel.LocalRect.x, y);
            yield return null;
        }

        // The last loop frame can stop short of newY, so the final position is set exactly.
        panel.LocalRect = panel.LocalRect.WithPosition(panel.LocalRect.x, newY);
    }

    /// <summary>
    /// Turning on starts a pulse only when none is running, so repeated reveals don't stack pulses.
    /// Turning off stops the pulse and resets the toggle color to white.
    /// </summary>
    private void HighlightToggle(bool on)
    {
        var toggle = ui.GetWidget("LogToggle");
        if (!on)
        {
            if (highlightTask != null)
            {
                highlightTask.Stop();
                highlightTask = null;
            }
            toggle.FGColor = Color.white;
        }
        if (on && highlightTask == null)
        {
            highlightTask = new Task(DoToggleHighlight(toggle));
        }
    }

    /// <summary>
    /// Loops until stopped. p follows a sine with a one-second period, so at t = 0.25 the toggle
    /// shows HighlightColor and at t = 0.75 plain white, with alpha forced to 1.
    /// </summary>
    IEnumerator DoToggleHighlight(Widget w)
    {
        var start = Time.time;
        while (true)
        {
            var t = Time.time - start;
            var p = (Mathf.Sin(t * 2 * Mathf.PI) + 1) / 2;
            w.FGColor = (HighlightColor * p + Color.white * (1 - p)).WithA(1);
            yield return null;
        }
    }
}
