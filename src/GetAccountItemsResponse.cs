/*
 * The server's reply listing the account's items.
 */
using System;

[Serializable]
public class GetAccountItemsResponse
{
	public string resultCode;
	public string resultMessage;
	public GetAccountItemsResponseData data;
}
