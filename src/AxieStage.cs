/*
 * One stage of the adventure, by its number.
 */
using System;

[Serializable]
public class AxieStage
{
	public int stageNo;
}
