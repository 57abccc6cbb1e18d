/*
 * Request body for a call on one account item (or several, comma-joined): the wallet and item in
 * data.
 */
using System;

[Serializable]
public class GenericItemRequest
{
	public GenericItemRequestData data;
}
