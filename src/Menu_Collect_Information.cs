/*
 * Menu of toggles for choosing a reference category: turning one on leaves it the only toggle on
 * and lists that category's documents as buttons, each of which spends a CollectInfo action on its
 * document. ItemNames derives category names from the toggles present, SelectItem enforces
 * one-at-a-time selection and hides any previous list, and ShowReferenceList rebuilds the list
 * from the HazardSources under a configured root. The OSHA Data toggle skips the list and collects
 * from its source directly.
 */
using System.Collections.Generic;
using System.Linq;
using Crucible.Extensions;
using UnityEngine;

public class CollectInfoMenu : MonoBehaviour
{
    IEnumerable<string> ItemNames
    {
        get
        {
            // Reads the toggles each time it is enumerated; names drop the 6-character "Toggle"
            // suffix, so "MSDSToggle" yields "MSDS".
            return ui.GetWidget("CollectInfoMenu").Children
                .OfType<Crucible.UI.Widgets.Toggle>()
                .Where(x => x.Name.EndsWith("Toggle"))
                .Select(x => x.Name.Substring(0, x.Name.Length - 6));
        }
    }

    // Hey, Unity!  *Guess* which kind of Game we want to find?
    private Game Game;
    private HazardDiscovery HazardDiscoveryPanel;
    
    public GameObject MSDSList;   // drag these into the prefab from inspector
    public GameObject Incidents;
    public GameObject Manuals;
    public GameObject OSHAData;
    public GameObject Reports;
    private Crucible.UI.UserInterface ui;

    void Awake()
    {
        this.Game = GameObjectExtensions.FindObjectOfType<Game>();
        this.HazardDiscoveryPanel = GameObjectExtensions.FindObjectOfType<HazardDiscovery>();
    }
    
	void Start ()
    {
        ui = GetComponent<Crucible.UI.UserInterface>();
        ClearItems();
	}
	
    /// <summary>
    /// Always hides the reference list first. Turning on a toggle that is off only sets its state;
    /// turning on one that is already on clears every other toggle; turning one off clears only
    /// that one.
    /// </summary>
    void SelectItem(string which, bool on)
    {
        ui.GetWidget("ReferenceList").Visible = false;
        var toggle = ui.GetWidget<Crucible.UI.Widgets.Toggle>(which + "Toggle");
        
        if (on && !toggle.State)
        {
            toggle.State = true;
        }
        else if (on)
        {
            foreach (var other in ItemNames.Where(x => x != which))
            {
                ui.GetWidget<Crucible.UI.Widgets.Toggle>(other + "Toggle").State = false;
            }
        }
        else if (toggle.State)
        {
            toggle.State = false;
        }
    }
    
    /// <summary>
    /// Called from Start so every toggle begins off and no list is showing.
    /// </summary>
    public void ClearItems()
    {
        foreach (var item in ItemNames)
        {
            SelectItem(item, false);
        }
    }

    void MSDSToggle_Changed(bool state)
    {
        SelectItem("MSDS", state);
        
        if (state)
        {
            ShowReferenceList("SDS List", MSDSList);
        }        
    }
    
    void ManualsToggle_Changed(bool state)
    {
        SelectItem("Manuals", state);

        if (state)
        {
            ShowReferenceList("Manuals", Manuals);
        }
    }

    void ReportsToggle_Changed(bool state)
    {
        SelectItem("Reports", state);

        if (state)
        {
            ShowReferenceList("Company Records", Reports);
        }
    }

    /// <summary>
    /// Acts like a button: the toggle is switched straight back off and info is collected from the
    /// OSHA source with no list shown.
    /// </summary>
    void OSHADataToggle_Changed(bool state)
    {
        SelectItem("OSHAData", state);

        if (state)
        {
            var osha = OSHAData.GetComponent<HazardSource>();
            
            SelectItem("OSHAData", false); 

            CollectInfoFrom(osha);
        }
    }

    /// <summary>
    /// Same three outcomes as ActionPopup.TryPerformAction, but nothing is called when the modal
    /// closes, so this menu is not redrawn.
    /// </summary>
    void CollectInfoFrom(HazardSource source)
    {
        Hazard[] discoveries;
        
        if (!Game.TryPerformAction(PlayerActionType.CollectInfo, source, out discoveries))
        {
            ModalManager.GenericPopup.Show("${Not_Enough_Energy/Popup_Title}",
                                           "${Not_Enough_Energy/Popup_Text/Collect_Info}");
        }
        else if (discoveries.Length == 0)
        {
            ModalManager.GenericPopup.Show("${No_More_Hazards/Popup_Title}", "${No_More_Hazards/Popup_Text/Action}");
        }
        else
        {
            HazardDiscoveryPanel.Show(PlayerActionType.CollectInfo, source, discoveries);
        }
    }

    void IncidentsToggle_Changed(bool state)
    {
        SelectItem("Incidents", state);

        if (state)
        {
            ShowReferenceList("Incidents", Incidents);
        }
    }

    /// <summary>
    /// One template item per HazardSource under root, root's own included; each is offset by its
    /// index times its height plus 4, and clicking it collects from the document captured for that
    /// iteration.
    /// </summary>
    void ShowReferenceList(string title, GameObject root)
    {
        var documents = root.GetComponentsInChildren<HazardSource>();

        ui.GetWidget("ReferenceListTitle").Text = title;
        ui.Layout.ExpandWidgetTemplate("ReferenceItem", documents.Length);
        for (int i = 0; i < documents.Length; i++)
        {
            var document = documents[i];
            var item = ui.GetWidget<Crucible.UI.Widgets.Button>(string.Format("ReferenceItem[{0}]", i));
            item.Text = document.Label;
            item.LocalRect = item.LocalRect.WithOffset(0, i * (item.LocalRect.height + 4));
            item.Clicked += () => CollectInfoFrom(document);
        }
        ui.GetWidget("ReferenceList").Visible = true;
    }
}
