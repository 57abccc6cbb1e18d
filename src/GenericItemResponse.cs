/*
 * The server's reply to a call that changes the account's items: a result code ("0" on
 * success), a message, and what the call gave.
 */
using System;

[Serializable]
public class GenericItemResponse
{
	public string resultCode;
	public string resultMessage;
	public GenericItemResponseData data;
}
