using System.Collections.Generic;

using Crucible.Collections;

/// <summary>
/// The log of one turn.
/// </summary>
public class TurnLog
{
    public int StartingEnergy;
    public int EndingEnergy;
    public int EnergySpent;

    public int StartingCash;
    public int EndingCash;
    public int CashEarned;
    public int CashSpent;

    public int StartingEngagement;
    public int EndingEngagement;

    public int StartingMIScore;
    public int EndingMIScore;

    /// <summary>
    /// The energy spent this turn on management actions, weighted by kind.
    /// </summary>
    public float ManagementAPSpent;

    public List<PlayerActionType> ActionsPerformed = new List<PlayerActionType>();
    public List<Hazard> RevealedHazards = new List<Hazard>();
    public List<Hazard> MitigatedHazards = new List<Hazard>();
    public List<Hazard> ExpiredMitigations = new List<Hazard>();

    public List<Incident> NewIncidents = new List<Incident>();
    public List<Incident> ActiveIncidents = new List<Incident>();
    public List<Incident> IncidentInvestigations = new List<Incident>();

    /// <summary>
    /// The hazards employees reported by themselves, with who reported each.
    /// </summary>
    public List<Pair<Employee, Hazard>> VoluntaryInvolvements = new List<Pair<Employee, Hazard>>();
}
