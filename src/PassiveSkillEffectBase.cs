/*
 * One passive effect of a skill: what it changes and by how much.
 */
using System;

[Serializable]
public class PassiveSkillEffectBase
{
	public PassiveSkillEffectType passiveEffectType;
	public float factor;
}
