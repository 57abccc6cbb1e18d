/*
 * The battle state of a part's skill: whether it has already been used this turn.
 */
using System;

[Serializable]
public class AxieSkill
{
	public bool onCooldown;
}
