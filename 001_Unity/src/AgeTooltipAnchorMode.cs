using System;

/// <summary>
/// Where a tooltip is placed relative to its anchor or the mouse; the values combine as flags.
/// </summary>
[Flags]
public enum AgeTooltipAnchorMode
{
	Default = 0,
	FreeFollowMouse = 1 << 0,
	TooltipFullanchored = 1 << 1,
	Dynamic = 1 << 2,
	Right = 1 << 3,
	Left = 1 << 4,
	RightCenter = 1 << 5,
	MouseIsUnderAnchor = 1 << 6,
	InheritedTransform = 1 << 7,
	CurrentMouseOver = 1 << 8,
	BottomLeftOverlapsScreen = 1 << 9,
	RIGHT = 1 << 10,
	RIGHT_TOP_TO_LEFT = 1 << 11,
	RIGHT_TOP_TO_LEFT_TOP = 1 << 12
}
