using UnityEngine;

public class Log : MonoBehaviour
{
	public static void Info(string x)
	{
	}

	public static void Warning(string x)
	{
	}

	public static void Error(string x)
	{
	}

	public static void Red(string x)
	{
	}

	public static void Green(string x)
	{
	}

	public static void Blue(string x)
	{
	}

	public static void Yellow(string x)
	{
	}

	public static void White(string x)
	{
	}

	public static void Magenta(string x)
	{
	}

	public static void Black(string x)
	{
	}

	public static void WithSize(string x, int size)
	{
	}
}
