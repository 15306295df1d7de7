/*
 * Kinds of player action, with None as the zero default.
 */
using System;

[Serializable]
public enum PlayerActionType
{
	None = 0,
	VisualInspection = 1,
	ObserveOperation = 2,
	InspectArea = 3,
	ObserveArea = 4,
	InvolveEmployee = 5,
	CollectInfo = 6,
}
