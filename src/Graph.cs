/// <summary>
/// Names three curve shapes: power, square root and circle.
/// </summary>
public enum Graph
{
	Pow,
	Sqrt,
	Circle
}
