/*
 * One side of a battle: its creatures, the health and shield they share, its moon, star and sun
 * resources, its burn and the totals of what it did. It works out what the side takes from damage
 * (dodge, critical hits, defense, shield), heals, shields, burns and resource changes, charges the
 * creatures' mana cores with the resources gained, and casts a creature's skill. When its health
 * reaches 0 it tells the battle controller that it lost.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerState : MonoBehaviour
{
    public int playerIndex;
    public List<AxieState> axies = new List<AxieState>();
    public int[] resources = new int[4];
    public AxieBattleInputController inputController;
    public AxieBattleController battleController;
    public List<ModeBaseObj> gameModes;

    public int currentHealth;
    public int maxHealth;
    public int originalMaxHealth;
    public int currentShield;
    /// <summary>
    /// Burn still to come, and how much of it each turn start takes.
    /// </summary>
    public int burnDamage;
    public int burnInstallment;

    public int playerComboStreak;
    public int playerUseSkill;
    public int playerHeal;
    public int playerHighestHeal;
    public int playerShield;
    public int playerHighestShield;
    public int playerBreakShield;
    public int playerMatchMoon;
    public int playerMatchStar;
    public int playerMatchSun;
    public int playerMatchPower;

    public bool IsBurning => burnDamage > 0;

    public void SetGameModes(List<ModeBaseObj> gameModes)
    {
        this.gameModes = gameModes;
    }

    public void ResetBurn()
    {
        burnDamage = 0;
        burnInstallment = 0;
    }

    /// <summary>
    /// The burn is spread over the turns of the game data: 30 over 3 turns takes 10 a turn.
    /// </summary>
    public void AddBurn(int damage)
    {
        burnDamage += damage;
        int ticks = Mathf.Max(1, AxieDatabaseHelper.GetBattleFactors().burnTicks);
        burnInstallment = (burnDamage + ticks - 1) / ticks;
    }

    public int SpendBurnInstallment()
    {
        int damage = Mathf.Min(burnInstallment, burnDamage);
        burnDamage -= damage;
        if (burnDamage == 0)
        {
            burnInstallment = 0;
        }
        return damage;
    }

    /// <summary>
    /// Burn takes the shield first; returns the health it took.
    /// </summary>
    public int ReceiveBurnDamage(int damage)
    {
        int shieldLost = Mathf.Min(currentShield, damage);
        currentShield -= shieldLost;
        int healthLost = Mathf.Min(currentHealth, damage - shieldLost);
        currentHealth -= healthLost;
        return healthLost;
    }

    /// <summary>
    /// The stat decreases that this side's passives put on the other side.
    /// </summary>
    public StatModifier GetPassiveEnemyDebuffModifiers()
    {
        StatModifier debuff = new StatModifier();
        foreach (PassiveSkillEffectBase passive in GetPassiveEffects())
        {
            int amount = Mathf.RoundToInt(passive.factor);
            switch (passive.passiveEffectType)
            {
                case PassiveSkillEffectType.DecHealth: debuff.health -= amount; break;
                case PassiveSkillEffectType.DecSpeed: debuff.speed -= amount; break;
                case PassiveSkillEffectType.DecSkill: debuff.skill -= amount; break;
                case PassiveSkillEffectType.DecMorale: debuff.morale -= amount; break;
            }
        }
        return debuff;
    }

    /// <summary>
    /// The spawn weights that this side's passives add to the board's gems.
    /// </summary>
    public BoardModifier GetPassiveBoardModifiers()
    {
        BoardModifier boardModifier = new BoardModifier();
        foreach (PassiveSkillEffectBase passive in GetPassiveEffects())
        {
            int amount = Mathf.RoundToInt(passive.factor);
            switch (passive.passiveEffectType)
            {
                case PassiveSkillEffectType.IncMoon: boardModifier.gemModifiers[0] += amount; break;
                case PassiveSkillEffectType.IncStar: boardModifier.gemModifiers[1] += amount; break;
                case PassiveSkillEffectType.IncSun: boardModifier.gemModifiers[2] += amount; break;
                case PassiveSkillEffectType.IncPower: boardModifier.gemModifiers[3] += amount; break;
            }
        }
        return boardModifier;
    }

    /// <summary>
    /// Works out each creature's stats under the other side's debuffs; the side's health is the sum
    /// of its creatures' and it starts with no shield or resources.
    /// </summary>
    public void InitializeAxies(StatModifier enemyDebuff)
    {
        maxHealth = 0;
        foreach (AxieState axieState in axies)
        {
            axieState.playerState = this;
            if (axieState.hasAxie)
            {
                axieState.CalculateStats(enemyDebuff);
                maxHealth += axieState.maxHealth;
            }
        }
        originalMaxHealth = maxHealth;
        currentHealth = maxHealth;
        currentShield = 0;
        resources = new int[4];
    }

    public void ApplyManaCoreStartEffects()
    {
        foreach (AxieState axieState in axies)
        {
            if (axieState.hasAxie)
            {
                AddResources(axieState.GetManaCoreGains(-1, 0));
            }
        }
        RefreshSkillReady();
    }

    public void RemoveShield(float percentReduction)
    {
        currentShield = Mathf.Max(0, currentShield - Mathf.RoundToInt(currentShield * percentReduction));
    }

    public void SetMaxHealthFactor(float factor)
    {
        maxHealth = Mathf.Max(1, Mathf.RoundToInt(originalMaxHealth * factor));
        currentHealth = Mathf.Min(currentHealth, maxHealth);
    }

    public void SetCurrentHealth(float percent)
    {
        currentHealth = Mathf.Max(1, Mathf.RoundToInt(maxHealth * percent));
    }

    public void ManaVoid(float percentReduction)
    {
        for (int i = 0; i < 3; i++)
        {
            resources[i] -= Mathf.RoundToInt(resources[i] * percentReduction);
        }
        RefreshSkillReady();
    }

    /// <summary>
    /// The side takes the other side's resources as they were before either swapped.
    /// </summary>
    public void ManaSwap(BoardModifier opponentResources, BoardModifier ownResources)
    {
        for (int i = 0; i < 3; i++)
        {
            resources[i] = opponentResources.gemModifiers[i];
        }
        RefreshSkillReady();
    }

    public void ResetSkill()
    {
        foreach (AxieState axieState in axies)
        {
            if (axieState.hasAxie && axieState.axie.parts != null)
            {
                foreach (Part part in axieState.axie.parts)
                {
                    part.axieSkill.onCooldown = false;
                }
            }
        }
    }

    public void ResetSkillCastCount()
    {
        foreach (AxieState axieState in axies)
        {
            axieState.skillCastCount = 0;
        }
    }

    public void RefreshSkillReady()
    {
        foreach (AxieState axieState in axies)
        {
            axieState.CheckSkillReady(resources);
        }
    }

    /// <summary>
    /// Moon, star and sun are added, times the Resourceful mode's factor when shouldMultiply is
    /// set; they charge the mana cores of their colour, whose gain effects add more.
    /// </summary>
    public void GainResources(BoardModifier boardModifier, bool shouldMultiply)
    {
        float factor = shouldMultiply && ModeHelper.HasMode(gameModes, ModeType.Resourceful) ? ModeHelper.GetModeFactor(gameModes, ModeType.Resourceful) : 1f;
        BoardModifier gained = new BoardModifier();
        for (int i = 0; i < 3; i++)
        {
            gained.gemModifiers[i] = Mathf.RoundToInt(boardModifier.gemModifiers[i] * factor);
        }
        AddResources(gained);
        foreach (AxieState axieState in axies)
        {
            int colour = axieState.hasAxie ? axieState.GetManaCoreResourceIndex() : -1;
            if (colour >= 0 && gained.gemModifiers[colour] > 0)
            {
                int charge = axieState.manaCharge;
                axieState.manaCharge += gained.gemModifiers[colour];
                AddResources(axieState.GetManaCoreGains(charge, axieState.manaCharge));
            }
        }
        RefreshSkillReady();
    }

    public void ReduceResources(BoardModifier boardModifier)
    {
        for (int i = 0; i < 3; i++)
        {
            resources[i] = Mathf.Max(0, resources[i] - boardModifier.gemModifiers[i]);
        }
        RefreshSkillReady();
    }

    public void GainShield(int shield)
    {
        currentShield += shield;
    }

    public void ReceiveHeal(int heal)
    {
        currentHealth = Mathf.Min(maxHealth, currentHealth + heal);
    }

    public void ReceiveShieldBreak(float factor)
    {
        RemoveShield(factor);
    }

    /// <summary>
    /// The damage left after the side's defense, the average of its creatures', takes its share.
    /// </summary>
    public int CalculateDefenseNegation(int damage, bool ignoreDefense)
    {
        if (ignoreDefense)
        {
            return damage;
        }
        float defense = Mathf.Clamp(Average(axieState => axieState.defenseFactor), 0f, 1f);
        return damage - Mathf.RoundToInt(damage * defense);
    }

    /// <summary>
    /// A dodged hit takes nothing. Otherwise the damage left after defense takes the shield first,
    /// then health; a life steal drains health only. Returns what was taken; at 0 health the side
    /// has lost.
    /// </summary>
    public int ReceiveCalculatedDamage(int damage, bool isCritical, bool isDodged, int damageAfterDefense, bool lifeSteal)
    {
        if (isDodged || damageAfterDefense <= 0)
        {
            return 0;
        }
        int shieldLost = lifeSteal ? 0 : Mathf.Min(currentShield, damageAfterDefense);
        currentShield -= shieldLost;
        int healthLost = Mathf.Min(currentHealth, damageAfterDefense - shieldLost);
        currentHealth -= healthLost;
        if (currentHealth <= 0)
        {
            battleController.InitiateEndGame(this);
        }
        return shieldLost + healthLost;
    }

    /// <summary>
    /// An attack on this side: dodged with the chance by which the side's dodge passes the
    /// attacker's accuracy, critical with the critical chance (times the game data's multiplier),
    /// and scaled by the round's damage modifier.
    /// </summary>
    public BattleActionResult CalculateReceiveDamage(int damage, float accuracy, float critical, float damageModifier)
    {
        BattleActionResult result = new BattleActionResult { shouldTrigger = true };
        result.isCritical = Random.Range(0f, 1f) < critical;
        result.isDodged = Random.Range(0f, 1f) < Average(axieState => axieState.dodgeFactor) - accuracy;
        float criticalMultiplier = result.isCritical ? AxieDatabaseHelper.GetBattleFactors().criticalMultiplier : 1f;
        result.attackDamage = Mathf.RoundToInt(damage * damageModifier * criticalMultiplier);
        return result;
    }

    /// <summary>
    /// The creature casts its skill on the other side; input comes back when the skill has played.
    /// </summary>
    public void InitiateSkillCast(AxieState axieState)
    {
        axieState.skillCastCount++;
        RefreshSkillReady();
        BattleState battleState = battleController.battleState;
        BattleActionResult result = axieState.CalculateSkillResult(battleState.targetPlayer, battleState.damageModifier);
        result.enableInputOnEnd = true;
        if (axieState.mixerController != null)
        {
            axieState.mixerController.PlayAttack();
        }
        BattleEventHelper.EnqueueEvent(new BattleActionEvent(result));
    }

    public PlayerStateHeader ConvertToStateData()
    {
        PlayerStateHeader header = new PlayerStateHeader
        {
            playerIndex = playerIndex,
            currentHealth = currentHealth,
            maxHealth = maxHealth,
            currentShield = currentShield,
            resources = (int[])resources.Clone(),
            playerComboStreak = playerComboStreak,
            playerUseSkill = playerUseSkill,
            playerHeal = playerHeal,
            playerHighestHeal = playerHighestHeal,
            playerShield = playerShield,
            playerHighestShield = playerHighestShield,
            playerBreakShield = playerBreakShield,
            playerMatchMoon = playerMatchMoon,
            playerMatchStar = playerMatchStar,
            playerMatchSun = playerMatchSun,
            playerMatchPower = playerMatchPower,
            axies = new List<AxieStateHeader>()
        };
        foreach (AxieState axieState in axies)
        {
            header.axies.Add(axieState.ConvertToStateData());
        }
        return header;
    }

    private void AddResources(BoardModifier boardModifier)
    {
        for (int i = 0; i < 3; i++)
        {
            resources[i] += boardModifier.gemModifiers[i];
        }
    }

    private List<PassiveSkillEffectBase> GetPassiveEffects()
    {
        List<PassiveSkillEffectBase> passives = new List<PassiveSkillEffectBase>();
        foreach (AxieState axieState in axies)
        {
            if (axieState.hasAxie)
            {
                passives.AddRange(axieState.GetPassiveEffects());
            }
        }
        return passives;
    }

    private float Average(System.Func<AxieState, float> value)
    {
        float total = 0f;
        int count = 0;
        foreach (AxieState axieState in axies)
        {
            if (axieState.hasAxie)
            {
                total += value(axieState);
                count++;
            }
        }
        return count > 0 ? total / count : 0f;
    }
}
