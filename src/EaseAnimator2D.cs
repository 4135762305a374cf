/// <summary>
/// Names four easing choices: none, in, out, and in-out.
/// </summary>
public enum EaseAnimator2D
{
	NoEase,
	EaseIn,
	EaseOut,
	EaseInOut
}
