/*
 * A serializable wrapper that holds a list of account items under items.
 */
using System;
using System.Collections.Generic;

[Serializable] 
public class AccountItemObjList
{
	public List<AccountItemObj> items;
}
