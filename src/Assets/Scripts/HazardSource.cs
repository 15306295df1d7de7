using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Crucible.Extensions;

/// <summary>
/// Anything the player can act on to reveal hazards: an area, a piece of equipment, a worker or a document.
/// </summary>
public class HazardSource : MonoBehaviour
{
    /// <summary>
    /// A hazard this source can reveal, with the actions that reveal it.
    /// </summary>
    [Serializable]
    public class HazardEntry
    {
        public Hazard Hazard;
        public PlayerActionType[] Actions;
    }

    public string Label;
    public string Description;
    public Texture PopupImage;

    public int TimesUsed;
    public int HazardsFound;
    public int HazardsMitigated;

    public List<HazardEntry> AvailableHazards = new List<HazardEntry>();

    /// <summary>
    /// All the hazards this source can reveal.
    /// </summary>
    public IEnumerable<Hazard> Hazards
    {
        get { return AvailableHazards.Select(e => e.Hazard); }
    }

    /// <summary>
    /// Returns the active, unrevealed hazards of the current phase that the action can reveal here.
    /// </summary>
    public IEnumerable<Hazard> GetRevealableHazards(PlayerActionType action)
    {
        var phase = GameObjectExtensions.FindObjectOfType<Game>().ActivePhase;

        return AvailableHazards
            .Where(e => e.Actions.Contains(action))
            .Select(e => e.Hazard)
            .Where(h => h.Active && !h.Revealed && h.Phase == phase);
    }

    /// <summary>
    /// Returns the energy the action costs on this source.
    /// </summary>
    public int GetActionCost(PlayerActionType action)
    {
        return action.GetCost();
    }
}
