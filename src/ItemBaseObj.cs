/*
 * The definition of one item type from the game data: its name, description, type and category,
 * rank, art and info links, base market price and the metadata entries every item of the type
 * shares.
 */
using System;

[Serializable]
public class ItemBaseObj
{
	public string id;
	public string name;
	public string desc;
	public string type;
	public string category;
	public string imageUrl;
	public string infoUrl;
	public int rank;
	public int basePrice;
	public ItemBaseMetadataObjList metadatas;
}
