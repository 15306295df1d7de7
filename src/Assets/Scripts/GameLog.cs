using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The log of one game: its settings and the log of every turn.
/// </summary>
public class GameLog
{
    public Config Config;

    public List<TurnLog> Turns = new List<TurnLog>();

    /// <summary>
    /// All the incidents that occurred.
    /// </summary>
    public IEnumerable<Incident> Incidents
    {
        get { return Turns.SelectMany(t => t.NewIncidents); }
    }

    /// <summary>
    /// All the hazards revealed.
    /// </summary>
    public IEnumerable<Hazard> RevealedHazards
    {
        get { return Turns.SelectMany(t => t.RevealedHazards); }
    }

    /// <summary>
    /// All the hazards mitigated.
    /// </summary>
    public IEnumerable<Hazard> MitigatedHazards
    {
        get { return Turns.SelectMany(t => t.MitigatedHazards); }
    }

    /// <summary>
    /// The energy spent in the turns ended so far.
    /// </summary>
    public int EnergySpent
    {
        get { return Turns.Sum(t => t.EnergySpent); }
    }

    /// <summary>
    /// The energy left unspent, and so turned into revenue, per turn.
    /// </summary>
    public int EnergyForRevenue
    {
        get { return Turns.Sum(t => t.StartingEnergy - t.EnergySpent); }
    }
}
