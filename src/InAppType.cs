/*
 * Purchase kinds. Undefined comes first, so it is the zero default.
 */
using UnityEngine;

public enum InAppType
{
	Undefined,
	Coins,
	Gems,
	Offer,
	Pack,
	NoAds,
	SubWeek,
	SubMonth,
	SubYear
}
