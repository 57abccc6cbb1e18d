/*
 * Serializable per-creature stat records: AxieStateData holds an id, paired initial and final
 * values for health, speed, skill and morale, plus max health, powers, float factors and skill
 * requirements. AxieStateHeader carries the same fields plus a live Axie reference, a defense
 * factor, and primal and mana core headers, including a list of mana core effects.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AxieStateData {
    public string axieId;

    public int initialHealth;
    public int initialSpeed;
    public int initialSkill;
    public int initialMorale;

    public int finalHealth;
    public int finalSpeed;
    public int finalSkill;
    public int finalMorale;

    public int maxHealth;
    public int damagePower;
    public int healingPower;
    public int shieldingPower;

    public float skillAffinity;
    public float dodgeFactor;
    public float accuracyFactor;
    public float criticalFactor;

    public BoardModifier initialSkillRequirement;
    public BoardModifier finalSkillRequirement;
}

[Serializable]
public class AxieStateHeader {
    public Axie axie;

    public string axieId;

    public int initialHealth;
    public int initialSpeed;
    public int initialSkill;
    public int initialMorale;

    public int finalHealth;
    public int finalSpeed;
    public int finalSkill;
    public int finalMorale;

    public int maxHealth;
    public int damagePower;
    public int healingPower;
    public int shieldingPower;

    public float skillAffinity;
    public float dodgeFactor;
    public float accuracyFactor;
    public float criticalFactor;
    public float defenseFactor;

    public BoardModifier initialSkillRequirement;
    public BoardModifier finalSkillRequirement;
    public PrimalCoreStateHeader primalCore;
    public ManaCoreStateHeader manaCore;
    public List<ManaCoreStateHeader> manaCoreEffects;
}
