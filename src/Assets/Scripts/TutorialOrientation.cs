/*
 * Placement modes: centered, to one of four sides, or absolute.
 */
using System;

[Serializable]
public enum TutorialOrientation
{
	Centered = 0,
	Left = 1,
	Right = 2,
	Above = 3,
	Below = 4,
	Absolute = 5,
}
