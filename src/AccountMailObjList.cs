/*
 * A serializable wrapper that holds a list of mails under items.
 */
using System;
using System.Collections.Generic;
   
[Serializable]
public class AccountMailObjList 
{
	public List<AccountMailObj> items;
}
