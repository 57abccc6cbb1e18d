/*
 * One slot of a side: the creature in it, its index in the team and whether the slot holds one.
 * The team editor's slots and picker cards each carry one for the creature they show.
 */
using System;

[Serializable]
public class AxieState
{
	public Axie axie;
	public int axieIndex;
	public bool hasAxie;
}
