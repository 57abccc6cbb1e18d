/*
 * Reports whether a trigger skill reacts to an event, which is true when the two trigger event
 * types are equal.
 */
using UnityEngine;

public class TriggerEvaluateHelper : MonoBehaviour
{
	public static bool EvaluateTrigger(TriggerEventType eventType, TriggerSkillEffectBase triggerSkill)
	{
		return eventType.Equals(triggerSkill.triggerEventType);
	}
}
