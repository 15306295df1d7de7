/*
 * Popup reporting an employee's hazard. Show fills the title and text from the employee's
 * HazardSource label, swaps in a new hazard display, and keeps a handler that OK calls after
 * hiding the popup.
 */
using Crucible;
using Crucible.Extensions;
using Crucible.UI;
using Crucible.UI.Widgets;
using UnityEngine;

public class EmployeeReport : MonoBehaviour {
    UserInterface ui;
    OKHandler okHandler;

    public bool Visible {
        get { return ui.enabled; }
    }

    void Awake() {
        // Set in Awake so Visible and Show work before Start has run.
        ui = GetComponent<UserInterface>();
    }

    public void Show(Employee e, Hazard h, OKHandler handler) {
        var hs = e.GetComponent<HazardSource>();
        okHandler = handler;
        ui.GetWidget("Frame").Text = "${Employee_Report/Popup_Title_Prefix} " + hs.Label;
        ui.GetWidget("Report").Text = hs.Label + " ${Employee_Report/Text_Suffix}";
        var hd = GameObjectExtensions.FindObjectOfType<HazardDisplay>();
        
        var clone = hd.Create(h, showCorrectedState:true);
        var w = ui.GetWidget("HazardDisplay");
        // Old content is cleared so only the new hazard's display is shown.
        w.RemoveAllChildren();
        w.AddChild(clone);

        ui.enabled = true;
    }

    public delegate void OKHandler();

    void OKButton_Clicked() {
        ui.enabled = false;
        if(okHandler != null) okHandler();
    }    
}
