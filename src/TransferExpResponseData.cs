/*
 * Both creatures' progression after the transfusion (or as the preview foresees it), the items it
 * gave, and for an extreme preview its token, the morphs each side receives against the slots it
 * has, and the change in spirit stones (positive spent, negative returned).
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TransferExpResponseData
{
	public AxieExtDataObj fromAxieExtData;
	public AxieExtDataObj toAxieExtData;
	public List<AccountItemObj> obtainedItems;
	public string previewToken;
	public int fromIncoming;
	public int toIncoming;
	public int fromCapacity;
	public int toCapacity;
	public int stoneDelta;
}
