/*
 * Reply to a team call: the team as the server now holds it.
 */
using System;

[Serializable]
public class TeamResponse
{
	public string resultCode;
	public string resultMessage;
	public TeamObj data;
}
