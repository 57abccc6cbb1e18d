/*
 * Matches meta crystals to axies. A crystal fits an axie when its affinity names the same gem type
 * as the axie's base affinity, and each crystal type (the name in front of "Essence") belongs to
 * one affinity, read from the craftable crystal bases. Also finds the axie that guidance crafts
 * and equips a crystal for: the first one in the team being edited.
 */
using System;
using System.Collections.Generic;

public static class MetaHelper
{
    /// <summary>
    /// The axie of the lowest filled slot of the team being edited, or null when every slot is
    /// empty ("null") or names an axie the account does not hold.
    /// </summary>
    public static Axie GetFirstAxieInGuidanceTeam()
    {
        List<string> teamAxieIds = AxieSessionHelper.GetCurrentEditTeamAxieIds();
        List<Axie> axieList = AxieSessionHelper.GetAxieList();
        if (teamAxieIds == null || axieList == null)
        {
            return null;
        }

        foreach (string axieId in teamAxieIds)
        {
            if (string.IsNullOrEmpty(axieId) || axieId.Equals("null"))
            {
                continue;
            }

            Axie axie = axieList.Find(a => a != null && string.Equals(a.id, axieId));
            if (axie != null)
            {
                return axie;
            }
        }

        return null;
    }

    /// <summary>
    /// The type of the first craftable crystal, other than Essence, whose affinity matches the
    /// axie's; "" for a null axie or when no crystal matches.
    /// </summary>
    public static string GetMetaTypeForAxie(Axie axie)
    {
        if (axie == null)
        {
            return "";
        }

        IEnumerable<MetaBaseObj> metaBaseList = AxieDatabaseHelper.GetCraftableMetaBaseList();
        if (metaBaseList == null)
        {
            return "";
        }

        foreach (MetaBaseObj metaBase in metaBaseList)
        {
            if (metaBase == null || string.IsNullOrEmpty(metaBase.type) || metaBase.type.Equals("Essence"))
            {
                continue;
            }

            if (IsAffinityOfAxie(metaBase, axie))
            {
                return metaBase.type;
            }
        }

        return "";
    }

    public static bool IsMetaBaseType(MetaBaseObj metaBase, string metaType)
    {
        return metaBase != null && string.Equals(metaBase.type, metaType);
    }

    /// <summary>
    /// False for a missing crystal, base or axie, or an affinity that names no gem type.
    /// </summary>
    public static bool IsMetaCompatibleWithAxie(MetaObj meta, Axie axie)
    {
        return meta != null && IsAffinityOfAxie(meta.metaBaseObj, axie);
    }

    private static bool IsAffinityOfAxie(MetaBaseObj metaBase, Axie axie)
    {
        if (metaBase == null || axie == null || axie.axieBase == null)
        {
            return false;
        }

        AxieGemType metaAffinity;
        if (!Enum.TryParse(metaBase.affinity, out metaAffinity))
        {
            return false;
        }

        return axie.axieBase.baseAffinity.Equals(metaAffinity);
    }
}
