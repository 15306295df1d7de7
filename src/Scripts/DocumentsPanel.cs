/*
 * Runs a documents drawer that slides in and out and lists the turn's costs. Start parks the frame
 * off screen and hooks UpdateLog to hazard mitigation and turn start. UpdateLog gathers
 * mitigations, new incidents and ongoing incidents into Entry rows and writes each into a copy of
 * the row template. Toggling picks Open or Close, and each of them starts a SlidePanel task for
 * the frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crucible.UI;
using Crucible.UI.Widgets;
using Crucible.Collections;
using UnityEngine;
using Crucible;
using Crucible.Extensions;


public class DocumentsPanel : MonoBehaviour {
    public Game Game;

    /// <summary>
    /// Closed position of the frame; the open position is 0.
    /// </summary>
    private const int hiddenY = -400;

    private UserInterface ui;

    private Crucible.Task slideTask;

    public Color OddRowColor = Color.white;
    public Color EvenRowColor = Color.white;

    void Start() {
        Game = (Game) FindObjectOfType(typeof(Game));
        ui = GetComponent<UserInterface>();
        
        var w = ui.GetWidget("Frame");
        w.LocalRect = w.LocalRect.WithPosition(w.LocalRect.x, hiddenY);

        var t = ui.GetWidget<Toggle>("Toggle");
        t.State = false;

        // Subscribing needs Game from the lookup above; the mitigated hazard is not used because
        // the list is rebuilt from scratch.
        Game.HazardMitigated += h => UpdateLog();
        Game.TurnStarted += UpdateLog;
    }

    void UpdateLog() {
        var entries = new List<Entry>();
        foreach(var h in Game.TurnLog.MitigatedHazards) {
            entries.Add(new Entry() {
                Description = h.MitigationText,
                CashCost = h.CashCost,
                EnergyCost = h.EnergyCost
            });
        }

        foreach(var i in Game.TurnLog.NewIncidents) {
            entries.Add(new Entry() {
                Description = i.Description,
                CashCost = i.DirectCost
            });
        }

        // Ongoing incidents are those active but not new; they show their indirect cost per turn,
        // while new ones show their direct cost.
        foreach(var i in Game.TurnLog.ActiveIncidents.Except(Game.TurnLog.NewIncidents)) {
            entries.Add(new Entry() {
                Description = i.Description,
                CashCost = i.IndirectCostPerTurn
            });
        }

        ui.Layout.ExpandWidgetTemplate("EntryRow", entries.Count);

        for(int i = 0; i < entries.Count; ++i) {
            var e = entries[i];
            var suffix = string.Format("[{0}]", i);
            Func<string, string> getName = x => "Entry" + x + suffix;

            var resultRow = ui.GetWidget(getName("Row"));
            // Each row moves down by its index times its height: with height 20, row 3 (i = 3)
            // sits 60 below the template.
            resultRow.LocalRect = resultRow.LocalRect.WithOffset(0, i * resultRow.LocalRect.height);
            // Index 0 is the first row, so even indices get OddRowColor.
            resultRow.BGColor = ((i & 1) == 0) ? OddRowColor : EvenRowColor;

            ui.GetWidget(getName("Description")).Text = e.Description;
            ui.GetWidget(getName("Energy")).Text = e.EnergyCost.ToString();
            ui.GetWidget(getName("Cash")).Text = string.Format("{0:C0}", e.CashCost);
        }
    }

    void Toggle_Changed(bool state) {
        ui.GetWidget("Toggle").Text = state ? "${Documents_Drawer/Close}" : "${Documents_Drawer/Open}";
        if(state) Open();
        else Close();
    }

    public void Open() {
        // Stopping the current slide first prevents competing coroutines; the next slide begins
        // from the frame's current position.
        if(slideTask != null) slideTask.Stop();
        slideTask = new Crucible.Task(SlidePanel(0, 0.15f));
    }

    public void Close() {
        if(slideTask != null) slideTask.Stop();
        slideTask = new Crucible.Task(SlidePanel(hiddenY, 0.15f));
    }

    private System.Collections.IEnumerator SlidePanel(int y, float delay) {
        var w = ui.GetWidget("Frame");
        var r = w.LocalRect;

        var start = Time.time;
        var delta = y - r.y;
        while(true) {
            var t = Time.time - start;
            if(t >= delay) break;
            // Ease-in by (t/delay)^2: halfway through the 0.15 s slide the frame has covered a
            // quarter of the distance.
            w.LocalRect = r.WithPosition(r.x, r.y + delta * t * t / delay / delay);
            yield return null;
        }

        // Sets the exact target after the loop, which ends before full progress.
        w.LocalRect = r.WithPosition(r.x, y);
    }

    class Entry {
        public string Description;
        public int EnergyCost;
        public int CashCost;
    }
}
