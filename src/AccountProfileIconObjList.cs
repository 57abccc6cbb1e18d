/*
 * A serializable wrapper that holds a list of profile icon records under items.
 */
using System;
using System.Collections.Generic;

[Serializable] 
public class AccountProfileIconObjList
{
	public List<AccountProfileIconObj> items;
}
