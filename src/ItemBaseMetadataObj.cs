/*
 * A named metadata entry of an item base, with a string value, a float factor and the name of the
 * image shown beside it.
 */
using System;

[Serializable]
public class ItemBaseMetadataObj
{
	public string name;
	public string value;
	public string imageUrl;
	public float factor;
}
