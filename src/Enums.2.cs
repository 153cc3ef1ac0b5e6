/*
 * Declares serializable enumerations for camera modes, character animations, easing, alignment,
 * line-end symbols, performance levels, rotation direction, update phase and XML load source.
 */
using System;

[Serializable]
public enum CameraModes {
	Controllable,
	Fixed,
	Freeview,
	Animated,
	Walking,
	ThirdPerson
}

[Serializable]
public enum CharacterAnimations {
	None,
	Stand,
	Forward,
	Back,
	Left,
	Right,
	TurnLeft,
	TurnRight,
	Jump,
	Run
}

[Serializable]
public enum EaseType {
	None,
	In,
	Out,
	InOut
}

[Serializable]
public enum HorzAlign {
	Left,
	Center,
	Right,
	None
}

/// <summary>
/// Line instantiates a cone or disc prefab for the matching value, and creates no symbol object for
/// None.
/// </summary>
[Serializable]
public enum PeakSymbol {
	None,
	Cone,
	Disc
}

[Serializable]
public enum PerformanceSettings {
	Low,
	Medium,
	High
}

[Serializable]
public enum RotationDirections {
	Clockwise,
	AntiClockwise
}

[Serializable]
public enum UpdateIn {
	Update,
	LateUpdate
}

[Serializable]
public enum VertAlign {
	Top,
	Center,
	Bottom,
	None
}

[Serializable]
public enum XMLLoadFrom {
	Resources,
	URL
}
