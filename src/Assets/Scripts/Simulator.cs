using System.Collections;
using System.Linq;
using UnityEngine;

using Crucible.Collections;

/// <summary>
/// Plays whole games by itself in simulation mode, to help balance the numbers, and logs each game's outcome.
/// </summary>
public class Simulator : MonoBehaviour
{
    public Game Game;

    /// <summary>
    /// The number of games to play per simulation.
    /// </summary>
    public int Games = 3;

    bool running;

    /// <summary>
    /// Plays the games, one turn a frame, then starts a fresh game for the player.
    /// </summary>
    public IEnumerator SimulateGame()
    {
        if (running)
            yield break;

        running = true;
        Game.SimulationMode = true;

        for (int n = 1; n <= Games; n++)
        {
            Game.Reset();
            Game.BeginNextTurn();

            while (true)
            {
                PerformActions();
                MitigateHazards();
                Game.EndTurn();

                yield return null;

                if (Game.Over)
                    break;

                Game.BeginNextTurn();
            }

            Debug.Log(string.Format(
                "Simulation game {0}: {1} turns, cash {2}, {3} hazards found, {4} hazards fixed, {5} incidents",
                n, Game.Turn, Game.Player.Cash,
                Game.Log.RevealedHazards.Count(), Game.Log.MitigatedHazards.Count(), Game.Log.Incidents.Count()));
        }

        Game.SimulationMode = false;
        running = false;

        Game.Reset();
        Game.BeginNextTurn();
    }

    /// <summary>
    /// Acts on sources with hazards left to reveal while the hours last.
    /// </summary>
    void PerformActions()
    {
        while (true)
        {
            var next = Game.HazardSources
                .SelectMany(s => s.AvailableHazards.SelectMany(e => e.Actions).Distinct()
                    .Where(a => CanPerform(a, s))
                    .Select(a => new Pair<HazardSource, PlayerActionType>(s, a)))
                .FirstOrDefault(p => p.First.GetActionCost(p.Second) <= Game.Player.Energy &&
                                     p.First.GetRevealableHazards(p.Second).Any());

            Hazard[] revealed;
            if (next == null || !Game.TryPerformAction(next.Second, next.First, out revealed))
                return;
        }
    }

    /// <summary>
    /// True if the action can be performed on the source (the action needs the source to be of its kind).
    /// </summary>
    static bool CanPerform(PlayerActionType action, HazardSource source)
    {
        switch (action)
        {
            case PlayerActionType.VisualInspection:
            case PlayerActionType.ObserveOperation:
                return source.GetComponent<Equipment>() != null;
            case PlayerActionType.InspectArea:
                return source.GetComponent<Area>() != null;
            case PlayerActionType.InvolveEmployee:
                return source.GetComponent<Employee>() != null;
            case PlayerActionType.ObserveArea:
            case PlayerActionType.CollectInfo:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Fixes the revealed hazards with the cheapest control it can afford (one that costs nothing, always).
    /// </summary>
    void MitigateHazards()
    {
        foreach (var h in Game.Hazards.Where(x => x.Active && x.Revealed && !x.Mitigated).ToArray())
        {
            var control = new[] { h.PPEMitigation, h.AdministrativeMitigation, h.EngineeringMitigation, h.SubstitutionMitigation, h.GenericMitigation }
                .Where(m => m.Available)
                .Where(m => m.EnergyCost <= Game.Player.Energy && (m.CashCost == 0 || m.CashCost <= Game.Player.Cash))
                .OrderBy(m => m.CashCost)
                .ThenBy(m => m.EnergyCost)
                .FirstOrDefault();

            if (control != null)
                Game.TryMitigateHazard(h, control);
        }
    }
}
