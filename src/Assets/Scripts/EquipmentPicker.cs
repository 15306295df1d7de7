/*
 * Finds each Equipment under "Environment" at start and, on Activate, sets their highlight colour,
 * highlight, enabled state and current action all together.
 */
using System;
using UnityEngine;

public class EquipmentPicker : MonoBehaviour
{
    public Color HighlightColor;

    private Equipment[] equipment;
    private Game game;

    // Use this for initialization
    void Start()
    {
        GameObject parent = GameObject.Find("Environment");
        this.equipment = parent.GetComponentsInChildren<Equipment>();
        this.game = (Game)FindObjectOfType(typeof(Game));
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Activate(PlayerActionType action, bool on)
    {
        foreach (var item in this.equipment)
        {
            var hl = item.GetComponent<Highlighter>();
            hl.HighlightColor = game.Config.EquipmentHighlightColor;
            hl.On = on;
            item.enabled = on;
            // OnMouseUpAsButton later passes this stored action to PerformAction.
            item.Action = action;
        }
    }
}
