/*
 * Fills one enchant outcome row with the enchant's icon, trigger text, description and rate as a
 * percentage.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PrimalEnchantNodeController : MonoBehaviour
{
	public Image enchantTypeImage;
	public TextMeshProUGUI enchantTypeName;
    public TextMeshProUGUI enchantTypeDesc;
	public TextMeshProUGUI enchantRate;

	public PrimalEnchantBaseObj primalEnchantRef;

	public void SetPrimalEnchant(PrimalEnchantBaseObj primalEnchantRef)
	{
		if (primalEnchantRef != null)
		{
			this.primalEnchantRef = primalEnchantRef;

			enchantTypeImage.sprite = ResourceHelper.LoadEnchantSprite(primalEnchantRef.type.ToString());
			// Enum.Parse throws when the type string is not a PrimalEnchantType name.
			PrimalEnchantType primalEnchantType = (PrimalEnchantType)System.Enum.Parse(typeof(PrimalEnchantType), primalEnchantRef.type);

			enchantTypeName.text = SkillDescHelper.GetEnchantTypeTrigger(primalEnchantType, primalEnchantRef.factor);
            enchantTypeDesc.text = SkillDescHelper.GetEnchantTypeDesc(primalEnchantType, primalEnchantRef.factor);
			// The "0%" format multiplies by 100 and rounds, so a rate of 0.25 reads "25%".
			enchantRate.text = string.Format("{0:0%}", primalEnchantRef.rate);
        }
		else
		{
			this.primalEnchantRef = null;
		}
    }
}
