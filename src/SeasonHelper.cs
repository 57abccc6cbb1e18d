/*
 * Applies season points to an account, carrying any overflow into further levels until the points
 * no longer cover the current level's requirement or the maximum season level is reached.
 */
using UnityEngine;

public class SeasonHelper
{
    public static void UpdateSeasonPointGained(AccountStatObj accountStat, int toGainPoint)
    {
        int currSeasonLevel = accountStat.seasonLevel;
        int currSeasonPoint = accountStat.seasonPoint;

        // Accounts already at or above the maximum are pinned to it with zero points.
        if (accountStat.seasonLevel < AxieDatabaseHelper.GetMaxSeasonLevel())
        {
            int currSeasonExpRequired = AxieDatabaseHelper.GetSeasonExpRequired(currSeasonLevel);
            int newSeasonPoint = currSeasonPoint + toGainPoint;
            int newSeasonLevel = currSeasonLevel;

            // Each pass spends the requirement of the level being left. For example, level 3 with
            // 40 points gaining 100, with requirements of 50 and then 80: 140 becomes level 4 with
            // 90, then level 5 with 10.
            while (newSeasonPoint >= currSeasonExpRequired && newSeasonLevel < AxieDatabaseHelper.GetMaxSeasonLevel())
            {
                newSeasonLevel++;
                newSeasonPoint -= currSeasonExpRequired;
                currSeasonExpRequired = AxieDatabaseHelper.GetSeasonExpRequired(newSeasonLevel);
            }

            // Points left over on reaching the maximum are discarded.
            if (newSeasonLevel == AxieDatabaseHelper.GetMaxSeasonLevel())
            {
                newSeasonPoint = 0;
            }

            accountStat.seasonLevel = newSeasonLevel;
            accountStat.seasonPoint = newSeasonPoint;

        }
        else
        {
            accountStat.seasonLevel = AxieDatabaseHelper.GetMaxSeasonLevel();
            accountStat.seasonPoint = 0;
        }
    }

}
