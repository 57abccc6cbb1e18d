/*
 * One body part of a creature: its id and part type, level and evolution level, the morph applied
 * to it, its base definition, and the battle state of its skill.
 */
using System;
using UnityEngine;

[Serializable]
public class Part
{
	public string id;
	public string type;
	public int level;
	public int evoLevel;
	public string morphPartId;
	public PartBase partBase;
	public AxieSkill axieSkill = new AxieSkill();

	/// <summary>
	/// The part's skill at the level it may use: a creature's part level capped at the maximum
	/// part level, a monster's part level as it is.
	/// </summary>
	public AxieSkillBase GetAxieSkillBase(bool isMonster)
	{
		int skillLevel = isMonster ? level : Mathf.Clamp(level, 1, AxieDatabaseHelper.GetMaxPartLevel());
		return AxieDatabaseHelper.GetAxieSkillBase(partBase, skillLevel);
	}
}
