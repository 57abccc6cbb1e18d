/*
 * A serializable wrapper that holds a list of part progress records under items.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AxiePartExtDataObjList
{
	public List<AxiePartExtDataObj> items;
}
