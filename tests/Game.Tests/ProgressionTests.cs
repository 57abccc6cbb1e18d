/*
 * Creature progression rules read from the game data file: the skill selection token, the
 * training result and season points.
 */
using Xunit;

namespace Game.Tests
{
    public class ProgressionTests
    {
        [Fact]
        public void SkillSelectionTokenRoundTripsAndResolvesAgainstThePartLevel()
        {
            SkillSelectionToken selection = SkillSelectionCodec.Decode(SkillSelectionCodec.Encode(2, 10));
            Part part = new Part { level = 3 };
            Axie axie = new Axie { parts = new[] { part, new Part { level = 4 } } };

            // The second argument comes back from Decode unchanged, even though the token writes
            // it as X.
            Assert.Equal("2X", SkillSelectionCodec.Encode(2, 10));
            Assert.Equal(10, selection.levelIndex);
            // Normalize upper-cases the token, and the string "null" becomes "00".
            Assert.Equal("3X", SkillSelectionCodec.Normalize("3x"));
            Assert.Equal("00", SkillSelectionCodec.Normalize("null"));
            Assert.Equal(3, SkillSelectionCodec.ResolveLevelIndex(0, part));
            // Both calls are expected to resolve to the part's level of 3. With a null part the
            // expected result is the maximum part level.
            Assert.Equal(3, SkillSelectionCodec.ResolveLevelIndex(8, part, axie));
            Assert.Equal(AxieDatabaseHelper.GetMaxPartLevel(), SkillSelectionCodec.ResolveLevelIndex(0, null));
        }

        [Fact]
        public void TrainingRebuildsPartLevelAndExpAcrossTheExpTable()
        {
            AxiePartExtDataObj before = new AxiePartExtDataObj { partId = "beast-mouth-01", level = 1, exp = 30 };
            InitiateTrainingResponseData training = new InitiateTrainingResponseData
            {
                oldAxiePartExtData = before,
                newAxiePartExtData = new AxiePartExtDataObj { id = "ext-1", level = 4, exp = 0 },
                trainingSession = new TrainingSessionObj { expReward = 400, bonusExpReward = 600 }
            };

            // Rebuilds the new part data from the old data using only expReward, so the bonus is
            // dropped.
            TrainingHelper.RemoveBonusExpFromTrainingResult(training);
            AxiePartExtDataObj capped = TrainingHelper.BuildPartExtDataWithExpReward(new AxiePartExtDataObj { level = 4, exp = 10 }, null, 5000);

            Assert.Equal("ext-1", training.newAxiePartExtData.id);
            Assert.Equal(3, training.newAxiePartExtData.level);
            // The expectation reads as follows: start at level 1 with 30 exp and add 400. Then 70
            // finishes level 1, 250 finishes level 2, and the rest stays at level 3.
            Assert.Equal(400 - 70 - 250, training.newAxiePartExtData.exp);
            Assert.Equal(0, training.trainingSession.bonusExpReward);
            // The old part data is expected to stay unchanged.
            Assert.Equal(1, before.level);
            // A reward well past the table's end stops at the maximum level with its exp cleared.
            Assert.Equal(AxieDatabaseHelper.GetMaxPartLevel(), capped.level);
            Assert.Equal(0, capped.exp);
        }

        [Fact]
        public void TrainingGradeCountsAffinityLevelAndSkill()
        {
            Axie trainee = new Axie { axieBase = new AxieBase { baseAffinity = AxieGemType.Moon }, parts = new[] { new Part { id = "beast-mouth-01", type = "Mouth", level = 1 } } };
            Axie trainer = new Axie { axieBase = new AxieBase { baseAffinity = AxieGemType.Moon }, parts = new[] { new Part { id = "beast-mouth-01-2", type = "Mouth", level = 3 } } };
            Axie stranger = new Axie { axieBase = new AxieBase { baseAffinity = AxieGemType.Sun }, parts = new[] { new Part { id = "bird-mouth-01", type = "Mouth", level = 1 } } };

            // Against a trainer of the same affinity and a matching mouth at a higher level, the
            // grade is expected to be 4. A stranger with a different affinity and part gets 1.
            Assert.Equal(4, TrainingHelper.GetTrainingGrade(trainee, trainee.parts[0], trainer));
            Assert.Equal(1, TrainingHelper.GetTrainingGrade(trainee, trainee.parts[0], stranger));
        }

        [Fact]
        public void SeasonPointsRaiseTheLevelAcrossThresholdsAndStopAtTheMaximum()
        {
            int required3 = AxieDatabaseHelper.GetSeasonExpRequired(3);
            int required4 = AxieDatabaseHelper.GetSeasonExpRequired(4);
            int maxLevel = AxieDatabaseHelper.GetMaxSeasonLevel();
            AccountStatObj one = new AccountStatObj { seasonLevel = 3, seasonPoint = 40 };
            AccountStatObj two = new AccountStatObj { seasonLevel = 3, seasonPoint = 40 };
            AccountStatObj top = new AccountStatObj { seasonLevel = maxLevel - 1, seasonPoint = 0 };

            // Exactly one level's requirement takes level 3 to 4, and the 40 points already held
            // stay over.
            SeasonHelper.UpdateSeasonPointGained(one, required3);
            SeasonHelper.UpdateSeasonPointGained(two, required3 + required4);
            // Far more points than needed stop at the maximum level with the point count reset to
            // 0.
            SeasonHelper.UpdateSeasonPointGained(top, 1000000);

            Assert.Equal((4, 40), (one.seasonLevel, one.seasonPoint));
            Assert.Equal((5, 40), (two.seasonLevel, two.seasonPoint));
            Assert.Equal((maxLevel, 0), (top.seasonLevel, top.seasonPoint));
        }
    }
}
