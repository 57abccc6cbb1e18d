/*
 * Four gem counts indexed moon 0, star 1, sun 2 and power 3, used for resources, costs and board
 * changes.
 */
using System;

[Serializable]
public class BoardModifier
{
	public int[] gemModifiers = new int[4];

	public BoardModifier()
	{
	}

	public BoardModifier(int moon, int star, int sun) : this(moon, star, sun, 0)
	{
	}

	public BoardModifier(int moon, int star, int sun, int power)
	{
		gemModifiers = new int[4] { moon, star, sun, power };
	}

	/// <summary>
	/// Adds the other modifier's counts index by index; a null modifier adds nothing.
	/// </summary>
	public void MergeModifier(BoardModifier boardModifier)
	{
		if (boardModifier == null || boardModifier.gemModifiers == null)
		{
			return;
		}

		for (int i = 0; i < gemModifiers.Length && i < boardModifier.gemModifiers.Length; i++)
		{
			gemModifiers[i] += boardModifier.gemModifiers[i];
		}
	}

	/// <summary>
	/// True when any count is above 0.
	/// </summary>
	public bool HasValues()
	{
		for (int i = 0; i < gemModifiers.Length; i++)
		{
			if (gemModifiers[i] > 0)
			{
				return true;
			}
		}

		return false;
	}
}
