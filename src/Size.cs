/*
 * Width-and-height value with component-wise arithmetic and exact float equality, used by
 * Animator2d to tween UI sizes.
 */
using UnityEngine;

public struct Size
{
	public float width;
	public float height;

	public Size(float w, float h)
	{
		width = w;
		height = h;
	}

	public static Size zero
	{
		get { return new Size(0, 0); }
	}

	public override bool Equals(object other)
	{
		// Casts without a type check, so a non-Size argument throws InvalidCastException and null
		// throws NullReferenceException.
		return (width == ((Size)other).width) && (height == ((Size)other).height);
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public static Size operator+(Size a, Size b)
	{
		return new Size(a.width + b.width, a.height + b.height);
	}

	public static Size operator/(Size a, float d)
	{
		// Dividing by zero follows float rules and gives infinity or NaN.
		return new Size(a.width / d, a.height / d);
	}

	public static bool operator==(Size lhs, Size rhs)
	{
		return (lhs.width == rhs.width && lhs.height == rhs.height);
	}

	public static bool operator!=(Size lhs, Size rhs)
	{
		return (lhs.width != rhs.width || lhs.height != rhs.height);
	}

	/// <summary>
	/// Both operand orders are defined, so 0.5f * s and s * 0.5f give the same result.
	/// </summary>
	public static Size operator*(float d, Size a)
	{
		return new Size(a.width * d, a.height * d);
	}

	public static Size operator*(Size a, float d)
	{
		return new Size(a.width * d, a.height * d);
	}

	public static Size operator-(Size a, Size b)
	{
		return new Size(a.width - b.width, a.height - b.height);
	}

	public static Size operator-(Size a)
	{
		return new Size(-a.width, -a.height);
	}
}
