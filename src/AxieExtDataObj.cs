/*
 * The progress of one creature as the server keeps it: level, exp, mastery, spirit grade and the
 * progress of its parts.
 */
using System;

[Serializable]
public class AxieExtDataObj
{
	public string axieId;
	public int level;
	public int exp;
	public int mastery;
	public int spiritGrade;
	public AxiePartExtDataObjList AxiePartExtData;
}
