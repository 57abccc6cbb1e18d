/*
 * Request body for a call that saves or creates a team of the account.
 */
using System;

[Serializable]
public class TeamRequest
{
	public TeamRequestData data;
}
