/*
 * Lists four gradient directions and a choice between global and local gradient modes.
 */
using UnityEngine;

public enum GradientDir
{
	Vertical,
	Horizontal,
	DiagonalLeftToRight,
	DiagonalRightToLeft
}

public enum GradientMode
{
	Global,
	Local
};
