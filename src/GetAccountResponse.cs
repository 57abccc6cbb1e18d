/*
 * The server's reply reading the signed-in account.
 */
using System;

[Serializable]
public class GetAccountResponse
{
	public string resultCode;
	public string resultMessage;
	public GetAccountResponseData data;
}
