/*
 * The account's items, each with its base and metadata.
 */
using System;

[Serializable]
public class GetAccountItemsResponseData
{
	public AccountItemObjList listAccountItems;
}
