/*
 * Holds the account item list reply together with the outcome of its transport: resultCode is "0"
 * when the server answered and its reply could be read, and response is that reply.
 */
using System;

[Serializable]
public class GetAccountItemsResponseWrapper
{
	public string resultCode;
	public string resultMessage;
	public GetAccountItemsResponse response;
}
