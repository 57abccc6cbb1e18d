/*
 * The server's reply to a transfusion or its preview. A preview that needs confirming may come
 * with result code "2" and a preview token.
 */
using System;

[Serializable]
public class TransferExpResponse
{
	public string resultCode;
	public string resultMessage;
	public TransferExpResponseData data;
}
