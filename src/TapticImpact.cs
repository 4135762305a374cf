/*
 * Impact vibration strengths. Light, not None, is the zero default.
 */
using UnityEngine;

public enum TapticImpact
{
	Light,
	Midium,
	Heavy,
	None
}
