/*
 * The range a meta crystal trait or special may roll in, for one trait type given by name.
 */
using System;

[Serializable]
public class MetaTraitBaseObj
{
	public string type;
	public float minFactor;
	public float maxFactor;
}
