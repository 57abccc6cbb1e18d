/*
 * Record of one gem: its type, its cell and whether it has landed.
 */
using System;

[Serializable]
public class GemStateData
{
	public AxieGemType gemType;
	public int xPos;
	public int yPos;
	public bool isFloored;
}
