/*
 * Record of the board: its gems, the spawn weights and the rainbow chance.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BoardStateData
{
	public List<GemStateData> gems;
	public BoardModifier boardModifier;
	public float specialGemChance;
}
