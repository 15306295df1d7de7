/*
 * Adds a Simulator to this object at start, linked to the scene's Game, and on click runs its
 * SimulateGame coroutine as a task.
 */
using Crucible.UI;
using Crucible.UI.Widgets;
using Crucible.Collections;
using UnityEngine;
using Crucible;
using Crucible.Extensions;

public class DevButton : MonoBehaviour {
    public Game Game;

    Simulator sim;

    void Start() {
        Game = (Game) FindObjectOfType(typeof(Game));
        sim = gameObject.AddComponent<Simulator>();
        sim.Game = Game;
    }

    void DevButton_Clicked() {
        new Crucible.Task(sim.SimulateGame());
    }
}
