/// <summary>
/// Two currencies for prices; Shard is 0 and the default.
/// </summary>
public enum PriceType
{
	Shard,
	Gem
}
