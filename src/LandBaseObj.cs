/*
 * The definition of one land: its id, name and key, scout rate, rank, whether it is premium, its
 * art and icon, map size, and what exploring it may drop.
 */
using System;

[Serializable]
public class LandBaseObj
{
	public string id;
	public string name;
	public string key;
	public int rate;
	public int rank;
	public bool premium;
	public string imageUrl;
	public string iconUrl;
	public int xCount;
	public int yCount;
	public LandDropRateObjList landDropRates;
}
