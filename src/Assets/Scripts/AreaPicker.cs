/*
 * Finds every Area under the "Environment" object at start and switches them all on or off
 * together, setting each one's highlight colour, highlight and enabled state.
 */
using System;
using UnityEngine;

public class AreaPicker : MonoBehaviour
{
    public Color HighlightColor;

    private Area[] areas;
    private Game game;

	// Use this for initialization
	void Start ()
    {
        // GameObject.Find returns null when no object has this name, so an object named
        // "Environment" must exist when Start runs.
        GameObject parent = GameObject.Find("Environment");
        this.areas = parent.GetComponentsInChildren<Area>();
        this.game = (Game)FindObjectOfType(typeof(Game));
	}

    // Update is called once per frame
    void Update()
    {

    }

    public void Activate(PlayerActionType action, bool on)
    {
        foreach (var area in this.areas)
        {
            var hl = area.GetComponent<Highlighter>();
            hl.HighlightColor = game.Config.AreaHighlightColor;
            hl.On = on;
            area.enabled = on;
        }
    }
}
