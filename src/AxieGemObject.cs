/*
 * The data of one gem on the board: its type and the cell it sits in, column xPos and row yPos
 * from the bottom.
 */
using System;

[Serializable]
public class AxieGemObject
{
	public AxieGemType gemType;
	public int xPos;
	public int yPos;

	public AxieGemObject()
	{
	}

	public AxieGemObject(AxieGemType gemType, int xPos, int yPos)
	{
		this.gemType = gemType;
		this.xPos = xPos;
		this.yPos = yPos;
	}
}
