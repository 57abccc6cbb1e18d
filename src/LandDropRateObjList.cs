/*
 * Holds a land's drop rates as an array under items.
 */
using System;

[Serializable]
public class LandDropRateObjList
{
	public LandDropRateObj[] items;
}
