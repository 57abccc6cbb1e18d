/*
 * Request body for a call on an item base rather than an owned item, such as crafting.
 */
using System;

[Serializable]
public class GenericItemBaseRequest
{
	public GenericItemBaseRequestData data;
}
