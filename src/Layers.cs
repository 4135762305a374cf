/*
 * Integer constants in three holder classes: layer numbers, type indices for placeable objects,
 * and keys for object properties.
 */
using UnityEngine;

public class Layers
{
	public const int Bullets = 8;
	public const int Coins = 9;
	public const int Jumper = 10;
	public const int Blocks = 11;
	public const int Exit = 13;
	public const int Star = 14;
	public const int Block = 15;
}

/// <summary>
/// Indices run from 1 to 15 with none repeated, so each value names one kind.
/// </summary>
public class ObjectIndex
{
	public const int coin = 1;
	public const int bullet = 2;
	public const int star = 3;
	public const int mover_2 = 4;
	public const int mover_3 = 5;
	public const int mover_4 = 6;
	public const int rotator_2 = 7;
	public const int rotator_3 = 8;
	public const int rotator_4 = 9;
	public const int rotator2_2 = 10;
	public const int rotator2_3 = 11;
	public const int rotator2_4 = 12;
	public const int jumper = 13;
	public const int fliper = 14;
	public const int balk = 15;
}

/// <summary>
/// Keys run from 1 to 6, each distinct.
/// </summary>
public class ObjectKey
{
	public const int index = 1;
	public const int posXYZ = 2;
	public const int rotation = 3;
	public const int speed = 4;
	public const int sleep = 5;
	public const int range = 6;
}
