/*
 * One stage of the adventure, by its number, with what a battle there meets: the enemy creatures,
 * how well the computer plays them, and the battle's modes.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AxieStage
{
	public int stageNo;
	public string aiType;
	public List<ModeBaseObj> modes;
	public List<AxieStageEnemy> enemies;
}
