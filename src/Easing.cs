/*
 * Bundles an ease mode, a curve shape and the exponent that Animator2d.ProgressFactorWithTime
 * uses; the single-argument constructor picks the Pow curve with rate 2, and each static property
 * builds a fresh value.
 */
using UnityEngine;

public struct Easing
{
	public EaseAnimator2D ease;
	public Graph graph;
	public float rate;

	public Easing(EaseAnimator2D e, Graph g, float r)
	{
		ease = e;
		graph = g;
		rate = r;
	}

	public Easing(EaseAnimator2D e)
	{
		ease = e;
		graph = Graph.Pow;
		rate = 2.0f;
	}

	public static Easing linear
	{
		get { return new Easing(EaseAnimator2D.NoEase); }
	}

	public static Easing easeIn
	{
		get { return new Easing(EaseAnimator2D.EaseIn); }
	}

	public static Easing easeOut
	{
		get { return new Easing(EaseAnimator2D.EaseOut); }
	}

	public static Easing easeInOut
	{
		get { return new Easing(EaseAnimator2D.EaseInOut); }
	}
}
