/*
 * Native ad kinds and ad screen positions, with CUSTOM as the default.
 */
using UnityEngine;

namespace AudienceNetwork
{
	internal enum NativeAdType
	{
		NativeAd,
		NativeBannerAd
	}

	public enum AdPosition
	{
		CUSTOM,
		TOP,
		BOTTOM
	}
}
