/*
 * A serializable record of one action on an account item, with its quantity, type and the affected
 * item.
 */
using System;

[Serializable]
public class AccountItemAuditObj
{
	public string action;
	public int quantity;
	public string type;
	public AccountItemObj AccountItem;
}
