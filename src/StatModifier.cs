/*
 * Amounts added to a creature's health, speed, skill and morale, such as the other side's
 * debuffs; all 0 by default.
 */
using System;

[Serializable]
public class StatModifier
{
	public int health;
	public int speed;
	public int skill;
	public int morale;
}
