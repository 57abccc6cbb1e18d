/*
 * Record of the mana core a creature fought with (its item, name and grade), or of one of its
 * effects (type, amount and the charge that fires it).
 */
using System;

[Serializable]
public class ManaCoreStateHeader
{
	public string accountItemId;
	public string name;
	public int grade;
	public string effectType;
	public float factor;
	public int threshold;
}
