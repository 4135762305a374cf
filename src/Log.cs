/*
 * Static logging entry points for levels, colours and sizes; every body is empty, so calls have no
 * effect.
 */
using UnityEngine;

public class Log : MonoBehaviour
{
	public static void Info(string message)
	{
	}

	public static void Warning(string message)
	{
	}

	public static void Error(string message)
	{
	}

	public static void Red(string message)
	{
	}

	public static void Green(string message)
	{
	}

	public static void Blue(string message)
	{
	}

	public static void Yellow(string message)
	{
	}

	public static void White(string message)
	{
	}

	public static void Magenta(string message)
	{
	}

	public static void Black(string message)
	{
	}

	public static void WithSize(string message, int size)
	{
	}
}
