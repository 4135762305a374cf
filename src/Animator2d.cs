/*
 * Tweens the position, scale, UI size or Image alpha of its own GameObject by running one
 * coroutine per request. Each public starter increments animationId, starts a coroutine, stores it
 * under that id and returns the id, which StopAnimation later uses to find it. Every coroutine
 * measures the distance from the current value to the target when it starts. Each frame it turns
 * the remaining fraction of time into an eased factor through ProgressFactorWithTime and sets
 * value = target - delta * factor, so factor 1 is the start and 0 is done. When a coroutine ends
 * it starts the optional finishRoutine.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class Animator2d : MonoBehaviour
{
	#region Variables

	/// <summary>
	/// Null when the object has no RectTransform; position code then falls back to
	/// transform.localPosition, and resizing needs it.
	/// </summary>
	private RectTransform rTransform;
	/// <summary>
	/// Read by FadeToValue, so FadeTo needs an Image on this GameObject.
	/// </summary>
	private Image image;
	/// <summary>
	/// Last id handed out; it starts at 0 and is incremented before use, so the first id is 1 and
	/// the -1 from ResizeBy never matches a real animation.
	/// </summary>
	private int animationId;

	/// <summary>
	/// Maps ids to running coroutines; entries stay until StopAnimation or StopAllAnimations
	/// removes them.
	/// </summary>
	private Dictionary<int, Coroutine> coroutines = new Dictionary<int, Coroutine>();

	#endregion

	// ************************************ START ************************************** //

	#region START

	private void Awake()
	{
		rTransform = gameObject.GetComponent<RectTransform>();
		image = gameObject.GetComponent<Image>();
	}

	#endregion

	#region Methods

	/// <summary>
	/// Takes a factor that is 1 at the start and 0 at the end. Above 0.5 (the first half of the
	/// time) it maps 2f-1 through the ease-in curve into 0.5..1, and below 0.5 it maps 2f through
	/// the ease-out curve into 0..0.5. Both halves give 0.5 at factor 0.5, so the curve is
	/// continuous.
	/// </summary>
	private static float FactorEaseInOut(float factor, float rate, Graph graph)
	{
		if (factor < 0.5f)
		{
			factor *= 2;
			return FactorEaseOut(factor, rate, graph) * 0.5f;
		}
		else
		{
			factor = 2.0f * factor - 1;
			return (FactorEaseIn(factor, rate, graph) + 1.0f) * 0.5f;
		}
	}

	/// <summary>
	/// The factor here is the remaining fraction of time, so with Pow and rate 2 halfway gives
	/// 0.5^2 = 0.25 and the value has already covered 75 percent of the way, a fast start. Unknown
	/// graphs fall through to linear.
	/// </summary>
	private static float FactorEaseOut(float factor, float rate, Graph graph)
	{
		switch (graph)
		{
			case Graph.Pow:
				return Mathf.Pow(factor, rate);

			case Graph.Sqrt:
				return 1.0f - Mathf.Pow(1.0f - factor, 1.0f / rate);

			case Graph.Circle:
				return 1.0f - Mathf.Pow(1.0f - Mathf.Pow(factor, rate), 1.0f / rate);
		}

		return factor;
	}

	/// <summary>
	/// Mirror of FactorEaseOut: with Pow and rate 2 halfway gives 1 - 0.5^2 = 0.75, so only 25
	/// percent of the way is covered, a slow start.
	/// </summary>
	private static float FactorEaseIn(float factor, float rate, Graph graph)
	{
		switch (graph)
		{
			case Graph.Pow:
				return 1.0f - Mathf.Pow(1.0f - factor, rate);

			case Graph.Sqrt:
				return Mathf.Pow(factor, 1.0f / rate);

			case Graph.Circle:
				return Mathf.Pow(1.0f - Mathf.Pow(1.0f - factor, rate), 1.0f / rate);
		}

		return factor;
	}

	/// <summary>
	/// Cubic Bezier in Bernstein form: t = 0 gives p0, t = 1 gives p3, and t = 0.5 weights the four
	/// points 0.125, 0.375, 0.375, 0.125.
	/// </summary>
	private Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		float u = 1.0f - t;
		float tt = t * t;
		float uu = u * u;
		float uuu = uu * u;
		float ttt = tt * t;

		Vector3 p = uuu * p0;
		p += 3f * uu * t * p1;
		p += 3f * u * tt * p2;
		p += ttt * p3;

		return p;
	}

	public void StopAllAnimations()
	{
		// StopAllCoroutines also stops finishRoutine coroutines started by this component, which
		// are not in the dictionary.
		StopAllCoroutines();
		coroutines.Clear();
	}

	public void StopAnimation(int animId)
	{
		// Throws KeyNotFoundException for an id that is not in the dictionary, including one
		// already stopped.
		StopCoroutine(coroutines[animId]);
		coroutines.Remove(animId);
	}

	public int MoveTo(Vector3 targetPosition, float animationTime, Easing easing = default(Easing), IEnumerator finishRoutine = null)
	{
		animationId++;
		Coroutine newRoutine = StartCoroutine(MoveToPosition(targetPosition, animationTime, easing, finishRoutine));
		coroutines.Add(animationId, newRoutine);
		return animationId;
	}

	public int MoveBy(Vector3 deltaPosition, float animationTime, Easing easing = default(Easing), IEnumerator finishRoutine = null)
	{
		animationId++;
		// The target is fixed from the position at call time, so a move already running does not
		// change where this one ends.
		Vector3 position = rTransform != null ? rTransform.anchoredPosition3D : transform.localPosition;
		Coroutine newRoutine = StartCoroutine(MoveToPosition(position + deltaPosition, animationTime, easing, finishRoutine));
		coroutines.Add(animationId, newRoutine);
		return animationId;
	}

	public int ScaleTo(float targetScale, float animationTime, Easing easing = default(Easing), IEnumerator finishRoutine = null)
	{
		// Uniform scale: 2 becomes (2, 2, 2).
		return ScaleTo(new Vector3(targetScale, targetScale, targetScale), animationTime, easing, finishRoutine);
	}

	public int ScaleTo(Vector3 targetScale, float animationTime, Easing easing = default(Easing), IEnumerator finishRoutine = null)
	{
		animationId++;
		Coroutine newRoutine = StartCoroutine(ScaleToValue(targetScale, animationTime, easing, finishRoutine));
		coroutines.Add(animationId, newRoutine);
		return animationId;
	}

	public int ScaleBy(Vector3 deltaScale, float animationTime, Easing easing = default(Easing), IEnumerator finishRoutine = null)
	{
		animationId++;
		Coroutine newRoutine = StartCoroutine(ScaleToValue(transform.localScale + deltaScale, animationTime, easing, finishRoutine));
		coroutines.Add(animationId, newRoutine);
		return animationId;
	}

	public int ResizeTo(Size targetSize, float animationTime, Easing easing = default(Easing), IEnumerator finishRoutine = null)
	{
		animationId++;
		Coroutine newRoutine = StartCoroutine(ResizeToValue(targetSize, animationTime, easing, finishRoutine));
		coroutines.Add(animationId, newRoutine);
		return animationId;
	}

	public int ResizeBy(Size deltaSize, float animationTime, Easing easing = default(Easing), IEnumerator finishRoutine = null)
	{
		// Returns -1 without starting anything when there is no RectTransform.
		if (rTransform == null)
		{
			Log.Red("ResizeBy is usable for UI objects only");
			return -1;
		}

		animationId++;
		// The start size is the rect's current width and height.
		Size size = new Size(rTransform.rect.width, rTransform.rect.height);
		Coroutine newRoutine = StartCoroutine(ResizeToValue(size + deltaSize, animationTime, easing, finishRoutine));
		coroutines.Add(animationId, newRoutine);
		return animationId;
	}

	public int FadeTo(float targetAlpha, float animationTime, Easing easing = default(Easing), IEnumerator finishRoutine = null)
	{
		animationId++;
		Coroutine newRoutine = StartCoroutine(FadeToValue(targetAlpha, animationTime, easing, finishRoutine));
		coroutines.Add(animationId, newRoutine);
		return animationId;
	}

	/// <summary>
	/// Public so other code can apply the same easing; NoEase or any other mode returns the factor
	/// unchanged.
	/// </summary>
	public static float ProgressFactorWithTime(float factor, Easing easing)
	{
		switch (easing.ease)
		{
			case EaseAnimator2D.EaseIn:
				return FactorEaseIn(factor, easing.rate, easing.graph);

			case EaseAnimator2D.EaseOut:
				return FactorEaseOut(factor, easing.rate, easing.graph);

			case EaseAnimator2D.EaseInOut:
				return FactorEaseInOut(factor, easing.rate, easing.graph);
		}

		return factor;
	}

	private IEnumerator MoveToPosition(Vector3 targetValue, float animationTime, Easing easing, IEnumerator finishRoutine)
	{
		Vector3 position = rTransform != null ? rTransform.anchoredPosition3D : transform.localPosition;
		Vector3 deltaValue = targetValue - position;

		// Zero time sets the target at once and waits one frame before the finish routine; a
		// negative time skips the loop below and leaves the value untouched.
		if (animationTime == 0)
		{
			if (rTransform != null)
				rTransform.anchoredPosition3D = targetValue;
			else
				transform.localPosition = targetValue;
			yield return null;
		}
		else
		{
			float restTime = animationTime;
			while (restTime > 0.0f)
			{
				restTime -= Time.deltaTime;
				// Clamping makes the last frame use factor 0, landing exactly on the target.
				// Example: time 1 with 0.4 s frames gives rest 0.6, 0.2 and 0 over three frames.
				if (restTime < 0.0f) restTime = 0.0f;

				// restTime / animationTime runs from just under 1 down to 0.
				float factor = ProgressFactorWithTime(restTime / animationTime, easing);

				if (rTransform != null)
					rTransform.anchoredPosition3D = targetValue - deltaValue * factor;
				else
					transform.localPosition = targetValue - deltaValue * factor;

				yield return null;
			}
		}

		// The follow-up runs on this component but is not registered, so StopAnimation cannot stop
		// it.
		if (finishRoutine != null)
			StartCoroutine(finishRoutine);
	}

	private IEnumerator ScaleToValue(Vector3 targetValue, float animationTime, Easing easing, IEnumerator finishRoutine)
	{
		// The start scale is read when the coroutine begins, which happens inside the starter's
		// StartCoroutine call.
		Vector3 deltaValue = targetValue - transform.localScale;

		if (animationTime == 0)
		{
			transform.localScale = targetValue;
			yield return null;
		}
		else
		{
			float restTime = animationTime;
			while (restTime > 0.0f)
			{
				restTime -= Time.deltaTime;
				if (restTime < 0.0f) restTime = 0.0f;

				float factor = ProgressFactorWithTime(restTime / animationTime, easing);

				transform.localScale = targetValue - deltaValue * factor;

				yield return null;
			}
		}

		if (finishRoutine != null)
			StartCoroutine(finishRoutine);
	}


	private IEnumerator ResizeToValue(Size targetValue, float animationTime, Easing easing, IEnumerator finishRoutine)
	{
		// Requires a RectTransform: rTransform is dereferenced here, and only ResizeBy checks for
		// it first.
		Size deltaValue = targetValue - new Size(rTransform.rect.width, rTransform.rect.height);

		if (animationTime == 0)
		{
			rTransform.sizeDelta = new Vector2(targetValue.width, targetValue.height);
			yield return null;
		}
		else
		{
			float restTime = animationTime;
			while (restTime > 0.0f)
			{
				restTime -= Time.deltaTime;
				if (restTime < 0.0f) restTime = 0.0f;

				float factor = ProgressFactorWithTime(restTime / animationTime, easing);

				// Each frame size = target - delta * factor, worked out per dimension by the Size
				// operators.
				Size size = targetValue - deltaValue * factor;
				rTransform.sizeDelta = new Vector2(size.width, size.height);

				yield return null;
			}
		}

		if (finishRoutine != null)
			StartCoroutine(finishRoutine);
	}

	private IEnumerator FadeToValue(float targetValue, float animationTime, Easing easing, IEnumerator finishRoutine)
	{
		// Color is a struct copy, so alpha is changed on mColor and written back whole; the other
		// channels keep their values from the start.
		Color mColor = image.color;
		float deltaValue = targetValue - mColor.a;

		if (animationTime == 0)
		{
			mColor.a = targetValue;
			image.color = mColor;
			yield return null;
		}
		else
		{
			float restTime = animationTime;
			while (restTime > 0.0f)
			{
				restTime -= Time.deltaTime;
				if (restTime < 0.0f) restTime = 0.0f;

				float factor = ProgressFactorWithTime(restTime / animationTime, easing);

				mColor.a = targetValue - deltaValue * factor;
				image.color = mColor;

				yield return null;
			}
		}

		if (finishRoutine != null)
			StartCoroutine(finishRoutine);
	}

	#endregion
}
