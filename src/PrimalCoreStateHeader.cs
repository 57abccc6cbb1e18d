/*
 * Record of the primal core a creature fought with: its item, name, grade and enchant.
 */
using System;

[Serializable]
public class PrimalCoreStateHeader
{
	public string accountItemId;
	public string name;
	public int grade;
	public string enchantType;
}
