using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Crucible.Extensions;

/// <summary>
/// An incident: the templates are kept under the "Incidents" object and copied when one occurs (Game.ActivateIncident).
///
/// An occurred incident can be investigated step by step: each step makes the next InvestigationResult current.
/// </summary>
public class Incident : MonoBehaviour
{
    /// <summary>
    /// What one step of an investigation explains and reveals.
    /// </summary>
    [Serializable]
    public class InvestigationResult
    {
        public string Explanation;
        public Hazard[] RevealedHazards;
    }

    public string Type;
    public string Description;

    public int DirectCost;
    public int IndirectCostPerTurn;

    /// <summary>
    /// The number of turns the incident stays active and costs IndirectCostPerTurn.
    /// </summary>
    public int ActiveDuration;

    /// <summary>
    /// The number of turns the incident can be investigated.
    /// </summary>
    public int TurnsToInvestigate;

    public int TurnsLeft;
    public int TurnsLeftToInvestigate;

    public bool Active;

    public Hazard Cause;
    public Employee Victim;
    public bool ManagementFail;

    /// <summary>
    /// Three ways to tell the victim's injury.
    /// </summary>
    public string[] InjuryResultStrings = new string[3];

    public InvestigationResult[] InvestigationResults = new InvestigationResult[0];

    /// <summary>
    /// The number of investigation steps taken; step n makes InvestigationResults[n - 1] current.
    /// </summary>
    int investigationLevel;

    /// <summary>
    /// Starts the investigation over: no step taken, nothing current.
    /// </summary>
    public void ResetInvestigationLevel()
    {
        investigationLevel = 0;
    }

    /// <summary>
    /// Takes the next investigation step, making the next result current (past the last, nothing is).
    /// </summary>
    public void AdvanceInvestigationLevel()
    {
        if (investigationLevel <= InvestigationResults.Length)
            investigationLevel++;
    }

    InvestigationResult CurrentResult
    {
        get
        {
            if (investigationLevel < 1 || investigationLevel > InvestigationResults.Length)
                return null;
            return InvestigationResults[investigationLevel - 1];
        }
    }

    /// <summary>
    /// True while there is an investigation step left to take.
    /// </summary>
    bool LevelLeft
    {
        get { return investigationLevel < InvestigationResults.Length; }
    }

    /// <summary>
    /// The explanation of the current investigation step, or "" if none is current.
    /// </summary>
    public string CurrentExplanation
    {
        get
        {
            var result = CurrentResult;
            return result != null ? result.Explanation : string.Empty;
        }
    }

    /// <summary>
    /// The hazards the current investigation step reveals (none if no step is current).
    /// </summary>
    public IEnumerable<Hazard> CurrentRevealedHazards
    {
        get
        {
            var result = CurrentResult;
            return result != null ? result.RevealedHazards : new Hazard[0];
        }
    }

    /// <summary>
    /// The energy the next investigation step costs (the game's IncidentInvestigationCosts for that step), or 0 if no step is left.
    /// </summary>
    public int NextEnergyCost
    {
        get
        {
            if (!LevelLeft)
                return 0;

            return GameObjectExtensions.FindObjectOfType<Game>().Config.IncidentInvestigationCosts[investigationLevel];
        }
    }

    /// <summary>
    /// True while the incident is active, still within its turns to investigate, and has a step left.
    /// </summary>
    public bool CanBeInvestigated
    {
        get { return Active && TurnsLeftToInvestigate > 0 && LevelLeft; }
    }
}
