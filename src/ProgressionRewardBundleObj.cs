/*
 * One reward of a progression step: what it is (an item name or a currency key) and how many.
 */
using System;

[Serializable]
public class ProgressionRewardBundleObj
{
	public string key;
	public int quantity;

	private static readonly string[] currencySpriteKeys =
	{
		"Gem", "Shard", "AXP", "Energy", "ExplorePoint", "DojoPoint", "SeasonPoint", "Valor", "HunterPoint"
	};

	/// <summary>
	/// The item sprite name for the key: a currency key written in any case or with spaces,
	/// underscores or hyphens gives its sprite name ("explore_point" gives "ExplorePoint"); any
	/// other key is returned as it is.
	/// </summary>
	public string GetSpriteKey()
	{
		if (string.IsNullOrEmpty(key))
		{
			return key;
		}

		string compactKey = key.Replace(" ", "").Replace("_", "").Replace("-", "");
		foreach (string spriteKey in currencySpriteKeys)
		{
			if (string.Equals(compactKey, spriteKey, StringComparison.OrdinalIgnoreCase))
			{
				return spriteKey;
			}
		}

		return key;
	}
}
