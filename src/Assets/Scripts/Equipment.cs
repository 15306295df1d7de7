/*
 * Makes a piece of equipment clickable in the same way as an area: hovering highlights it in the
 * configured mouseover colour and shows its hazard label, and a click opens the action popup for
 * its hazard source unless it is disabled or a camera drag is ending. EquipmentPicker stores the
 * current action type in Action.
 */
using System;
using Crucible;
using Crucible.UI;
using Crucible.UI.Widgets;
using UnityEngine;

[RequireComponent(typeof(Highlighter))]
[RequireComponent(typeof(HazardSource))]
[RequireComponent(typeof(SmartMeshCollider))]
public class Equipment : MonoBehaviour
{
	public int TimesObserved;
	public int TimesInspected;
	
    public PlayerActionType Action;
    
    public HazardSource hazardSource;
    public Game game;
    public Tooltip tooltip;

    // Use this for initialization
    void Start()
    {
        this.hazardSource = this.GetComponent<HazardSource>();
        this.game = (Game)FindObjectOfType(typeof(Game));
        this.tooltip = (Tooltip)FindObjectOfType(typeof(Tooltip));
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnMouseEnter()
    {
        this.GetComponent<Highlighter>().On = true;
        this.GetComponent<Highlighter>().PushColor(game.Config.EquipmentMouseoverColor);
        tooltip.Show(this, hazardSource.Label, string.Empty);
    }

    void OnMouseExit()
    {
        // After hover the highlight stays on only while the equipment is enabled, matching what
        // EquipmentPicker set; PopColor undoes the PushColor from OnMouseEnter.
        this.GetComponent<Highlighter>().On = this.enabled;
        this.GetComponent<Highlighter>().PopColor();
        tooltip.Hide(this);
    }

    void OnMouseDown()
    {

    }

    void OnMouseUp()
    {

    }

    void OnMouseUpAsButton()
    {
        if (!this.enabled || CameraControl.Active) return;

        this.PerformAction(this.Action);
    }

    public void PerformAction(PlayerActionType action)
    {
        ModalManager.ActionPopup.Show(hazardSource, ok => { });
    }
}
