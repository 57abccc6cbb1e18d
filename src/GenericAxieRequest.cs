/*
 * Request body for a call on one creature of the account.
 */
using System;

[Serializable]
public class GenericAxieRequest
{
	public GenericAxieRequestData data;
}
