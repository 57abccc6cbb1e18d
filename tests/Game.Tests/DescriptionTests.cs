/*
 * Skill and trait texts: a part's skill from the game data and a meta crystal's rolled trait,
 * each shown with its factor.
 */
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test reads text from the game data and the description helpers, then compares it with
    /// the exact string a player would see.
    /// </summary>
    public class DescriptionTests
    {
        [Fact]
        public void SkillTextsShowTheEffectsOfThePartSkillAtItsLevel()
        {
            // The skill is taken from a Part at level 2, so the expected 110% is the effect at
            // that level and not a fixed value from the part base.
            AxieSkillBase skill = new Part { level = 2, partBase = AxieDatabaseHelper.GetPartBase("beast-mouth-01") }.GetAxieSkillBase(false);

            Assert.Equal("Deals 110% damage", skill.GetActiveSkillEffectDesc());
            // The enchant text takes the block count as a separate argument, and that count
            // appears in the sentence: 3 gives "Crushes 3 Sun blocks".
            Assert.Equal("Crushes 3 Sun blocks", SkillDescHelper.GetEnchantTypeDesc(PrimalEnchantType.BreakSun, 3));
        }

        [Fact]
        public void TraitTextShowsTheRolledFactorWithinTheBaseRange()
        {
            // The rolled trait is given as an item metadata entry named "Trait" with factor 0.08,
            // and MetaObj builds its traits from these entries.
            AccountItemObj item = new AccountItemObj
            {
                id = "crystal-1",
                itemBaseID = "fiery-crystal-1",
                ItemMetadatas = new AccountItemMetadataObjList { items = new System.Collections.Generic.List<AccountItemMetadataObj> { new AccountItemMetadataObj { name = "Trait", value = "IncDamage", factor = 0.08f } } }
            };
            MetaObj crystal = new MetaObj(item);
            MetaTraitObj trait = crystal.traits[0];
            // The allowed range comes from the crystal's base, found by trait type, while the
            // rolled factor comes from the item.
            MetaTraitBaseObj range = crystal.metaBaseObj.FindMetaTraitBase(trait.GetMetaTraitType());

            // The format string has three slots: the rolled factor, then the base minimum, then
            // the base maximum. 0.08 prints as 8%, so the slots show fractions as percents, giving
            // "8% [5%-10%]".
            string text = string.Format(MetaDescHelper.GetMetaTraitDesc(trait.GetMetaTraitType()), trait.factor, range.minFactor, range.maxFactor);

            Assert.Equal("Increase Damage Power", MetaDescHelper.GetMetaTraitName(trait.GetMetaTraitType()));
            Assert.Equal("8% [5%-10%]", text);
        }
    }
}
