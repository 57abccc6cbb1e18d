/*
 * One active effect of a skill: what it does and by how much.
 */
using System;

[Serializable]
public class ActiveSkillEffectBase
{
	public ActiveSkillEffectType activeEffectType;
	public float factor;
}
