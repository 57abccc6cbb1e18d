/*
 * A named metadata entry with a string value and a float factor, tied to an account item by id.
 */
using System;

[Serializable]
public class AccountItemMetadataObj
{
	public string id;
	public string name;
	public string value;
	public string accountitemID;
	public float factor;
}
