/*
 * Request body for a transfusion between two creatures, and for its preview.
 */
using System;

[Serializable]
public class TransferExpRequest
{
	public TransferExpRequestData data;
}
