using UnityEngine;

using Crucible.Extensions;

public static class PlayerActionTypeExtensions
{
    /// <summary>
    /// Returns the energy the action costs: the game's TalkActionCost for involving an employee, its DefaultActionCost for the rest.
    /// </summary>
    public static int GetCost(this PlayerActionType action)
    {
        var config = GameObjectExtensions.FindObjectOfType<Game>().Config;

        if (action == PlayerActionType.InvolveEmployee)
            return config.TalkActionCost;

        return config.DefaultActionCost;
    }
}
