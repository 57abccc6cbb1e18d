/*
 * One creature of the account: its id and name, level, tier, spirit grade and mastery, its picture,
 * its base, its six parts, the primal core it carries, whether it is one of the starter creatures,
 * and for battle its turn count and whether it is a monster.
 */
using System;
using UnityEngine;

[Serializable]
public class Axie
{
	public string id;
	public string name;
	public int level;
	public int tier;
	public int spiritGrade;
	public int mastery;
	public int turns;
	public bool isMonster;
	public bool isStarter;
	public Sprite imageSprite;
	public AxieBase axieBase;
	public Part[] parts;
	public AxiePrimalCore primalCore;

	/// <summary>
	/// A shallow copy: its own numbers can change without touching this creature, while the base,
	/// parts and primal core are shared.
	/// </summary>
	public Axie Clone()
	{
		return (Axie)MemberwiseClone();
	}
}
