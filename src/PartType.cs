/// <summary>
/// Six body parts valued 0 to 5; None is 6, so default(PartType) is Mouth.
/// </summary>
public enum PartType
{
	Mouth,
	Horn,
	Back,
	Tail,
	Ears,
	Eyes,
	None
}
