/*
 * The definition of one profile icon: its id, name, rank and when it was added.
 */
using System;

[Serializable]
public class ProfileIconBaseObj
{
	public string profileIconId;
	public string name;
	public int rank;
	public string createdAt;
}
