/*
 * One enchant a primal core can take: its id, its type (a PrimalEnchantType name), its amount,
 * rank, and the chance, from 0 to 1, that enchanting gives it.
 */
using System;

[Serializable]
public class PrimalEnchantBaseObj
{
	public string id;
	public string type;
	public float factor;
	public int rank;
	public float rate;
}
