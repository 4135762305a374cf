/*
 * Outcomes for notification-style vibration. Success is the zero default.
 */
using UnityEngine;

public enum TapticNotification
{
	Success,
	Warning,
	Error
}
