/*
 * One trigger effect of a skill: the battle event that fires it, the active effect it then has and
 * by how much.
 */
using System;

[Serializable]
public class TriggerSkillEffectBase
{
	public TriggerEventType triggerEventType;
	public ActiveSkillEffectType triggerEffectType;
	public float factor;
}
