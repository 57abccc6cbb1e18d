/*
 * One of the account's teams, with its id and name: per slot, the creature and the primal core,
 * meta crystal and mana core equipped on it, each an id, with null or "null" for an empty slot.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TeamObj
{
	public string id;
	public string name;
	public List<string> axieIds;
	public List<string> primalCoreIds;
	public List<string> metaIds;
	public List<string> manaCoreIds;
}
