/*
 * The definition of one primal core: its id and name, and what salvaging it gives (primal dust and
 * a bonus item).
 */
using System;

[Serializable]
public class PrimalCoreBaseObj
{
	public string id;
	public string name;
	public int salvageDustQuantity;
	public string salvageItemName;
	public int salvageItemQuantity;
}
