/*
 * Makes a scene area clickable: hovering highlights it in the configured mouseover colour and
 * shows its hazard label as a tooltip, and a click opens the action popup for its hazard source
 * unless the area is disabled or a camera drag is ending.
 */
using Crucible;
using Crucible.Math;
using Crucible.UI;
using Crucible.UI.Widgets;
using UnityEngine;

[RequireComponent(typeof(Highlighter))]
[RequireComponent(typeof(HazardSource))]
[RequireComponent(typeof(SmartMeshCollider))]
public class Area : MonoBehaviour
{
	public int TimesInspected;

    private HazardSource hazardSource;
    private Game game;
    private Highlighter highlighter;
    private Tooltip tooltip;
    private Task tooltipTask;

    // Use this for initialization
    void Start()
    {
        this.hazardSource = this.GetComponent<HazardSource>();
        this.game = (Game)FindObjectOfType(typeof(Game));
        this.highlighter = this.GetComponent<Highlighter>();
        this.tooltip = (Tooltip)FindObjectOfType(typeof(Tooltip));
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnMouseEnter()
    {
        this.highlighter.On = true;
        this.highlighter.PushColor(game.Config.AreaMouseoverColor);
        tooltip.Show(this, hazardSource.Label, string.Empty);
    }

    void OnMouseExit()
    {
        // The highlight stays on after hover only while the area is enabled, which is the state
        // AreaPicker sets.
        this.highlighter.On = this.enabled;
        this.highlighter.PopColor();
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
        // CameraControl.Active is set by a camera drag, so letting go of a drag over the area is
        // not taken as a click.
        if (!this.enabled || CameraControl.Active) return;

        this.PerformInspection();
    }

    public void PerformInspection()
    {
        ModalManager.ActionPopup.Show(hazardSource, ok => { });
    }
}
