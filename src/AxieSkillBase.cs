/*
 * A part's skill at one level: its name, the moon, star, sun and power it costs, and its active,
 * passive and trigger effects.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AxieSkillBase
{
	public string skillName;
	public int level;
	public int moonRequired;
	public int starRequired;
	public int sunRequired;
	public int powerRequired;
	public List<ActiveSkillEffectBase> activeEffects;
	public List<PassiveSkillEffectBase> passiveEffects;
	public List<TriggerSkillEffectBase> triggerEffects;

	/// <summary>
	/// A new modifier each call, with the moon, star, sun and power costs at indexes 0 to 3.
	/// </summary>
	public BoardModifier GetSkillRequirement()
	{
		return new BoardModifier(moonRequired, starRequired, sunRequired, powerRequired);
	}

	/// <summary>
	/// One line per active effect that is not None; "" when there is none.
	/// </summary>
	public string GetActiveSkillEffectDesc()
	{
		List<string> descs = new List<string>();
		if (activeEffects != null)
		{
			foreach (ActiveSkillEffectBase effect in activeEffects)
			{
				if (effect != null && effect.activeEffectType != ActiveSkillEffectType.None)
				{
					descs.Add(SkillDescHelper.GetActiveSkillDesc(effect.activeEffectType, effect.factor));
				}
			}
		}

		return string.Join("\n", descs);
	}

	public string GetPassiveSkillEffectDesc()
	{
		List<string> descs = new List<string>();
		if (passiveEffects != null)
		{
			foreach (PassiveSkillEffectBase effect in passiveEffects)
			{
				if (effect != null && effect.passiveEffectType != PassiveSkillEffectType.None)
				{
					descs.Add(SkillDescHelper.GetPassiveSkillDesc(effect.passiveEffectType, effect.factor));
				}
			}
		}

		return string.Join("\n", descs);
	}

	/// <summary>
	/// Each line is the trigger's label followed by the effect it fires, e.g. the label for
	/// EndTurn and then the Heal text.
	/// </summary>
	public string GetTriggerSkillEffectDesc()
	{
		List<string> descs = new List<string>();
		if (triggerEffects != null)
		{
			foreach (TriggerSkillEffectBase effect in triggerEffects)
			{
				if (effect != null && effect.triggerEventType != TriggerEventType.None && effect.triggerEffectType != ActiveSkillEffectType.None)
				{
					descs.Add(SkillDescHelper.GetTriggerSkillDesc(effect.triggerEventType) + " " +
						SkillDescHelper.GetActiveSkillDesc(effect.triggerEffectType, effect.factor));
				}
			}
		}

		return string.Join("\n", descs);
	}
}
