/*
 * Fills and shows the end-of-game or mid-game summary window. Start builds two ItemLists that pair
 * labels with lambdas, so each value and color is read from Game only when PopulateWindow fills
 * the rows. Show(final) records whether the game is over, populates the window and enables the
 * interface. The final flag also decides the title, which buttons appear, how the graph's last
 * turn is computed, and whether Quit and Replay load a level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Crucible.Collections;
using Crucible.Extensions;
using Crucible.UI;
using Crucible.UI.Widgets;
using UnityEngine;
using System.Linq;

public class GameResults : MonoBehaviour {
    public Widget Frame { get; private set; }
    public Widget NumIncidentsHeading { get; private set; }
    public Widget CashHeading { get; private set; }
    public Widget ActionItem { get; private set; }
    public Widget OutcomeItem { get; private set; }

    UserInterface ui;
    Game game;
    Widget safety_culture_meter;
    ItemList actionItems;
    ItemList outcomeItems;
    bool isFinal;

    void Start() {
        ui = GetComponent<UserInterface>();
        game = GameObjectExtensions.FindObjectOfType<Game>();

        // Observe & Inspect adds up three action types: area inspection, visual inspection and
        // observing an operation.
        actionItems = new ItemList() {
            { "# of Hazards Identified", () => game.HazardsIdentified.Count().ToString() },
            { "# of Hazards Mitigated", () => game.HazardsMitigated.Count().ToString() },
            { "# of Collect Info Actions", () => game.ActionsPerformed.Count(a => a == PlayerActionType.CollectInfo).ToString() },
            { "# of Observe & Inspect Actions", () => game.ActionsPerformed.Count(a => a == PlayerActionType.InspectArea || 
                                                                                  a == PlayerActionType.VisualInspection || 
                                                                                  a == PlayerActionType.ObserveOperation).ToString() },
            { "# of Involve Workers Actions", () => game.ActionsPerformed.Count(a => a == PlayerActionType.InvolveEmployee).ToString() },
            { "# of Investigate Incident Actions", () => game.Log.Turns.SelectMany(t => t.IncidentInvestigations).Count().ToString() }
        };

        // Net profit shows light red when cash is negative and green otherwise. A turn counts as
        // high engagement when its starting engagement is at or above the bonus threshold, and as
        // a management failure when its starting score is at or below the tier-1 fail value.
        outcomeItems = new ItemList() {
            { "Net Profit", () => game.Player.Cash.ToString("C0"), () => game.Player.Cash < 0 ? new Color(1.0f, 0.4f, 0.4f) : Color.green},
            { "Total Cash Earned", () => game.CashEarned.ToString("C0") },
            { "Cash Spent on Fixing Hazards", () => game.CashSpentOnMitigations.ToString("C0") },
            { "Cash Lost to Incidents", () => game.CashLostToIncidents.ToString("C0") },
            { "# of Incidents", () => game.IncidentsOccurred.Count().ToString() },
            { "# ${Turn_Label}s High Worker Engagement", () => game.Log.Turns.Count(t => t.StartingEngagement >= game.Config.InvolvementBonusThreshold).ToString() },
            { "# ${Turn_Label}s of Management Failure", () => game.Log.Turns.Count(t => t.StartingMIScore <= game.Config.ManagementScoreTier1Fail).ToString() }
        };

        Frame = ui.GetWidget("Frame");
        NumIncidentsHeading = ui.GetWidget("NumIncidentsHeading");
        CashHeading = ui.GetWidget("CashHeading");
        ActionItem = ui.GetWidget("ActionItem");
        OutcomeItem = ui.GetWidget("OutcomeItem");
        safety_culture_meter = ui.GetWidget("SafetyCultureMeter");
    }

    public void Show() {
        Show(true);
    }

    public void Show(bool final) {
        isFinal = final;
        PopulateWindow(final);
        ui.enabled = true;
    }

    void HelpButton_Clicked() {
        // This URL is used only by the web player; other platforms open a local manual.html
        // instead.
        var url = ((Game) FindObjectOfType(typeof(Game))).Config.HazardLogHelpURL;

        if(Application.isWebPlayer) {
            Application.ExternalEval(string.Format("window.open('{0}')", url));
        } else if(Application.platform == RuntimePlatform.WindowsPlayer) {
            url = "manual.html";
            Application.OpenURL(url);
        } else {
            url = "manual.html";
            // Outside the web and Windows players the manual is opened as a file URL under the
            // application's data folder.
            Application.OpenURL("file:" + Application.dataPath + "/" + url);
            Debug.Log("Trying to open: file:" + Application.dataPath + "/" + url);
        }
    }

    void QuitButton_Clicked() {
        ui.enabled = false;
        // Closing a mid-game summary only hides it; after the final summary the first level is
        // loaded.
        if(isFinal) Application.LoadLevel(0);
    }

    void ReplayButton_Clicked() {
        ui.enabled = false;
        // Replay reloads the current level, again only after the final summary.
        if(isFinal) Application.LoadLevel(Application.loadedLevel);
    }

    private void PopulateWindow(bool final) {
        var incidents = game.IncidentsOccurred.ToArray();

        if(final) {
            Frame.Text = "Game Over: " + game.Config.MaxTurns + " ${Turn_Label} Complete";
        } else {
            Frame.Text = "Game Summary at ${Turn_Label} " + game.Turn;
        }


        NumIncidentsHeading.Text = incidents.Length.ToString();

        CashHeading.Text = game.Player.Cash.ToString("C0");
        CashHeading.FGColor = game.Player.Cash >= 0 ? Color.green : Color.red;

        // Fills the Label and Count children of each expanded row from a ListItem; reading Value
        // and ColorFunc here runs their lambdas at this moment.
        Action<Widget, ListItem, IDictionary<string, Widget>> fillItem = (w, item, m) => {
            m["Label"].Text = item.Label;
            m["Count"].Text = item.Value;
            m["Count"].FGColor = item.ColorFunc();
        };

        ActionItem.ExpandDown(actionItems, 3.0f, fillItem);


        OutcomeItem.ExpandDown(outcomeItems, 3.0f, fillItem);

        var graph = GetComponent<Stats>();
        var turns = game.Log.Turns;

        // Each turn's energy spent feeds the graph; at least one logged turn is expected, since
        // Last and Max below need a non-empty list.
        var safety = turns.Select(t => t.EnergySpent).ToList();
        var cash = turns.Select(t => t.EndingCash).ToList();

        if(!isFinal) {
            // Mid-game the last turn is still in progress, so its spending is its starting energy
            // minus current energy, e.g. 10 - 4 = 6.
            safety[safety.Count - 1] = turns.Last().StartingEnergy - game.Player.Energy;
            cash[cash.Count - 1] = game.Player.Cash;
        }

        graph.YRange = new Crucible.Math.Range(0, safety.Max());
        graph.XRange = new Crucible.Math.Range(1.0f, turns.Count);
        graph.LineColor = Color.red;
        graph.FillColor = Color.red.WithA(0.5f);
        // Points pair turn numbers 1..n with that turn's energy, matching the XRange of 1 to the
        // turn count.
        graph.Data = Enumerable.Range(1, turns.Count).Zip(safety).Select(p => new Vector2(p.First, p.Second)).ToList();
        graph.XLabel = "${Energy_Label}s Spent on Safety Per ${Turn_Label}";
        graph.Refresh();

        // The meter width is the safety culture value, capped at 1.0.
        safety_culture_meter.LocalRect = safety_culture_meter.LocalRect.WithWidth(Mathf.Min(game.SafetyCulture, 1.0f));

        // Management failure takes precedence over the engagement bonus: red, then green,
        // otherwise yellow.
        if(game.ManagementFailure)
        {
            safety_culture_meter.BGColor = Color.red;
        }
        else if(game.EngagementBonus)
        {
            safety_culture_meter.BGColor = Color.green;
        }
        else
        {
            safety_culture_meter.BGColor = Color.yellow;
        }

        // Replay appears only on the final summary; mid-game the quit button becomes a plain OK.
        ui.GetWidget("ReplayButton").Visible = final;
        ui.GetWidget("QuitButton").Text = final ? "Main Menu" : "${General/OK}";
    }

    class ListItem {
        public ListItem(string label, Func<string> func, Func<Color> colorFunc) {
            Label = label;
            ValueFunc = func;
            ColorFunc = colorFunc;
        }

        /// <summary>
        /// Items without a color function get white text.
        /// </summary>
        public ListItem(string label, Func<string> func)
            : this(label, func, () => Color.white) { ; }

        public string Label { get; private set; }
        public Func<string> ValueFunc { get; private set; }
        /// <summary>
        /// Calls the function on each read, so the text matches the game state at the time it is
        /// read.
        /// </summary>
        public string Value { get { return ValueFunc(); } }
        public Func<Color> ColorFunc { get; private set; }
    }

    /// <summary>
    /// Implementing IEnumerable along with the Add overloads lets Start build these lists with
    /// collection initializer syntax; each Add wraps a label and its functions in a ListItem.
    /// </summary>
    class ItemList : IEnumerable<ListItem> {
        List<ListItem> items = new List<ListItem>();

        IEnumerator IEnumerable.GetEnumerator() {
           return items.GetEnumerator();
        }

        public IEnumerator<ListItem> GetEnumerator() {
            return items.GetEnumerator();
        }

        public void Add(string label, Func<string> func) {
            items.Add(new ListItem(label, func));
        }

        public void Add(string label, Func<string> func, Func<Color> colorFunc) {
            items.Add(new ListItem(label, func, colorFunc));
        }
    }
}
