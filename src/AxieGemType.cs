/// <summary>
/// Six gem kinds valued 0 to 5, with Power first and Random last at 5.
/// </summary>
public enum AxieGemType
{
	Power,
	Moon,
	Star,
	Sun,
	Rainbow,
	Random
}
