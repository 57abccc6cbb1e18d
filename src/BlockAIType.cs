/// <summary>
/// Four ordered levels, Never 0 to High 3, so enum comparisons follow that order.
/// </summary>
public enum BlockAIType
{
	Never,
	Low,
	Normal,
	High
}
