/*
 * RequestReview always returns false without doing anything.
 */
using UnityEngine;

public class HMNativeReviewRequest {
	public static bool RequestReview() {
		return false;
	}
}
