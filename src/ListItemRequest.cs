/*
 * Request body for putting an account item up for sale on the marketplace.
 */
using System;

[Serializable]
public class ListItemRequest
{
	public ListItemRequestData data;
}
