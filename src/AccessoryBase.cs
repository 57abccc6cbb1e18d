/*
 * Serializable accessory definitions carry identity, slot, rarity, rank, descriptions and stamina,
 * health and energy modifiers. A separate wrapper class holds them as an array under items.
 */
using UnityEngine;

[System.Serializable]
public class AccessoryBaseObj
{
	public string id;
	public string key;
	public string name;
	public string type;
	public string category;
	public string slot;
	public string rarity;
	public string rankName;
	public int rank;
	public string desc;
	public string description;
	public int addStamina;
	public int addHealth;
	public int reduceEnergy;
}

[System.Serializable]
public class AccessoryBaseObjList
{
	public AccessoryBaseObj[] items;
}
