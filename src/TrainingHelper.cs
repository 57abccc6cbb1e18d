/*
 * Recomputes a trained part's level and exp from its pre-training state plus only the base exp
 * reward, and grades how well a trainer suits a trainee on a scale of 1 to 4.
 * RemoveBonusExpFromTrainingResult passes the old and new part data to
 * BuildPartExtDataWithExpReward, which works on a copy and leaves both inputs untouched, then
 * zeroes the session's bonus. GetTrainingGrade uses GetPartByType to find the trainer's part of
 * the same type as the target part.
 */
using UnityEngine;

public class TrainingHelper
{
	/// <summary>
	/// Overwrites the new part data with a result built from the old data plus expReward alone, so
	/// the bonus exp no longer counts toward level or exp. Returns without change when the data or
	/// its session is null.
	/// </summary>
	public static void RemoveBonusExpFromTrainingResult(InitiateTrainingResponseData trainingData)
	{
		if (trainingData == null || trainingData.trainingSession == null)
		{
			return;
		}

		trainingData.newAxiePartExtData = BuildPartExtDataWithExpReward(
			trainingData.oldAxiePartExtData,
			trainingData.newAxiePartExtData,
			trainingData.trainingSession.expReward);
		trainingData.trainingSession.bonusExpReward = 0;
	}

	public static AxiePartExtDataObj BuildPartExtDataWithExpReward(
		AxiePartExtDataObj oldPartExtData,
		AxiePartExtDataObj newPartExtData,
		int expReward)
	{
		// The new data is copied for its identity fields, or the old data is copied when there is
		// no new data. Level and exp are then rebuilt from the old data.
		AxiePartExtDataObj resultPartExtData = CopyPartExtData(
			newPartExtData != null ? newPartExtData : oldPartExtData);
		if (oldPartExtData == null || resultPartExtData == null)
		{
			return resultPartExtData;
		}

		int maxPartLevel = AxieDatabaseHelper.GetMaxPartLevel();
		resultPartExtData.level = Mathf.Clamp(oldPartExtData.level, 1, maxPartLevel);
		resultPartExtData.exp = Mathf.Max(0, oldPartExtData.exp);

		int remainingExpReward = Mathf.Max(0, expReward);
		while (remainingExpReward > 0 && resultPartExtData.level < maxPartLevel)
		{
			// The requirement is looked up by level minus one, so level 1 uses entry 0.
			int requiredExp = Mathf.Max(0, AxieDatabaseHelper.GetPartExpRequired(resultPartExtData.level - 1));
			int neededExp = Mathf.Max(0, requiredExp - resultPartExtData.exp);
			// If the current exp already meets the requirement, or the requirement is 0, the part
			// levels up without spending any reward.
			if (neededExp <= 0)
			{
				resultPartExtData.level++;
				resultPartExtData.exp = 0;
				continue;
			}

			// Example: at a requirement of 100 with exp 30, a reward of 90 spends 70 to level up
			// with exp 0. The remaining 20 then becomes exp if the next level needs more than 20.
			if (remainingExpReward < neededExp)
			{
				resultPartExtData.exp += remainingExpReward;
				remainingExpReward = 0;
				break;
			}

			remainingExpReward -= neededExp;
			resultPartExtData.level++;
			resultPartExtData.exp = 0;
		}

		// At the cap, exp is always 0, even when the old data was already at max level.
		if (resultPartExtData.level >= maxPartLevel)
		{
			resultPartExtData.level = maxPartLevel;
			resultPartExtData.exp = 0;
		}

		return resultPartExtData;
	}

	private static AxiePartExtDataObj CopyPartExtData(AxiePartExtDataObj source)
	{
		if (source == null)
		{
			return null;
		}

		return new AxiePartExtDataObj()
		{
			id = source.id,
			axieId = source.axieId,
			partId = source.partId,
			morphPartId = source.morphPartId,
			level = source.level,
			exp = source.exp,
			axiePartExtDataAccountWalletId = source.axiePartExtDataAccountWalletId,
			axieextdataID = source.axieextdataID,
		};
	}

	public static int GetTrainingGrade(Axie axie, Part targetPart, Axie trainerAxie)
	{
		AxieGemType axieType = axie.axieBase.baseAffinity;
		AxieGemType trainerType = trainerAxie.axieBase.baseAffinity;
		bool isSameType = trainerType.Equals(axieType);

		Part mainPart = GetPartByType(targetPart.type, trainerAxie);
		int trainerMainPartLevel = mainPart.level;
		int axieMainPartLevel = targetPart.level;
		bool isHigherLevel = trainerMainPartLevel > axieMainPartLevel;

		string trainerMainPartSkillId = SkillDescHelper.GetPartId(mainPart.id, 1);
		string axieMainPartSkillId = SkillDescHelper.GetPartId(targetPart.id, 1);
		bool isSameSkillType = trainerMainPartSkillId.Equals(axieMainPartSkillId);

		// The grade starts at 1 and gains one point for the same affinity, one for a strictly
		// higher trainer part level, and one for a matching skill id, so it ranges from 1 to 4.
		int trainingGrade = 1;
		if (isSameType)
		{
			trainingGrade++;
		}

		if (isHigherLevel)
		{
			trainingGrade++;
		}

		if (isSameSkillType)
		{
			trainingGrade++;
		}

		return trainingGrade;
	}

	/// <summary>
	/// Returns the first part whose type matches, or null if none does.
	/// </summary>
	public static Part GetPartByType(string type, Axie axie)
	{
		for (int i = 0; i < axie.parts.Length; i++)
		{
			Part part = axie.parts[i];
			if (!part.type.Equals(type))
			{
				continue;
			}

			return part;
		}

		return null;
	}
}
