/*
 * One battle mode: its type, by name, and the factor it applies.
 */
using System;

[Serializable]
public class ModeBaseObj
{
	public string type;
	public float factor;

	/// <summary>
	/// None when type names no mode.
	/// </summary>
	public ModeType GetModeType()
	{
		ModeType modeType;
		return Enum.TryParse(type, out modeType) ? modeType : ModeType.None;
	}
}
