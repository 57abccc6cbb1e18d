/*
 * The battle's screen: each side's creatures, health, shield, resources and burn, the round and
 * damage modifier, the turn order and whose turn it is, the combo, the banner of the last action,
 * a skill button for each of the player's creatures, the boss damage counter in a boss raid, and
 * the result panel with its button back to the lobby. The player is player 1, the enemy player 2.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class AxieBattleUIController : MonoBehaviour
{
    public BattleState battleState;
    /// <summary>
    /// While set, the board takes no input from the player.
    /// </summary>
    public bool isPopup;

    public TextMeshProUGUI actionText;
    public TextMeshProUGUI roundText;
    public TextMeshProUGUI comboText;
    public TextMeshProUGUI turnOrderText;
    public TextMeshProUGUI turnText;
    public CanvasGroup turnIndicator;
    public TextMeshProUGUI bossDamageText;
    public TextMeshProUGUI playerAxiesText;
    public TextMeshProUGUI enemyAxiesText;
    public TextMeshProUGUI playerHealthText;
    public TextMeshProUGUI enemyHealthText;
    public TextMeshProUGUI playerResourceText;
    public TextMeshProUGUI enemyResourceText;
    public TextMeshProUGUI playerBurnText;
    public TextMeshProUGUI enemyBurnText;
    /// <summary>
    /// One per slot of the player's team: the creature's skill cost and whether it is ready.
    /// </summary>
    public TextMeshProUGUI[] skillButtonTexts;
    public GameObject resultPanel;
    public TextMeshProUGUI resultText;

    private List<AxieState> turnSequence = new List<AxieState>();

    private void Update()
    {
        PlayerState player = battleState.player1;
        PlayerState enemy = battleState.player2;
        playerAxiesText.text = AxieNames(player);
        enemyAxiesText.text = AxieNames(enemy);
        playerHealthText.text = HealthText(player);
        enemyHealthText.text = HealthText(enemy);
        playerResourceText.text = ResourceText(player);
        enemyResourceText.text = ResourceText(enemy);
        for (int i = 0; i < skillButtonTexts.Length; i++)
        {
            AxieState axieState = i < player.axies.Count ? player.axies[i] : null;
            int[] cost = axieState != null && axieState.hasAxie && axieState.realTimeSkillRequirement != null ? axieState.realTimeSkillRequirement.gemModifiers : null;
            skillButtonTexts[i].text = cost != null
                ? axieState.axie.name + " skill " + cost[0] + "/" + cost[1] + "/" + cost[2] + (axieState.skillReady ? " READY" : "")
                : "";
        }
        if (bossDamageText.gameObject.activeSelf)
        {
            bossDamageText.text = "Boss damage " + (battleState.bossRaidStartingHealth - enemy.currentHealth);
        }
    }

    /// <summary>
    /// The banner; with a side, it names the side that acts.
    /// </summary>
    public void DisplayAction(string text, PlayerState side = null)
    {
        actionText.text = side != null ? SideName(side) + ": " + text : text;
    }

    public void SetTurnIndicatorAlpha(float alpha)
    {
        turnIndicator.alpha = alpha;
    }

    public void RefreshCombo()
    {
        comboText.text = battleState.comboCounter > 0 ? "COMBO " + battleState.comboCounter : "";
    }

    public void SyncBurnStatus()
    {
        playerBurnText.text = BurnText(battleState.player1);
        enemyBurnText.text = BurnText(battleState.player2);
    }

    public void SyncDamageModifier()
    {
        roundText.text = "Round " + (battleState.roundCount + 1) + "  Damage x" + battleState.damageModifier.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
    }

    public void InitializeTurnDisplay(List<AxieState> turnSequence)
    {
        this.turnSequence = turnSequence;
        SetCurrentTurnIndicator(-1);
    }

    /// <summary>
    /// The counter shows only in a boss raid.
    /// </summary>
    public void InitializeBossDamageCounter()
    {
        bossDamageText.gameObject.SetActive(AxieSessionHelper.GetBattleType() == BattleType.BossRaid);
    }

    /// <summary>
    /// The turn order, the creature at that index in brackets.
    /// </summary>
    public void SetCurrentTurnIndicator(int index)
    {
        List<string> names = new List<string>();
        for (int i = 0; i < turnSequence.Count; i++)
        {
            string name = turnSequence[i].axie.name;
            names.Add(i == index ? "[" + name + "]" : name);
        }
        turnOrderText.text = string.Join(" > ", names);
    }

    public void SetAxieTurnIndicator(AxieState axieState)
    {
        turnText.text = SideName(axieState.playerState) + " turn: " + axieState.axie.name;
    }

    /// <summary>
    /// The skill button of the player's creature in that slot: casts the skill when it is ready.
    /// </summary>
    public void CastSkill(int slot)
    {
        List<AxieState> axies = battleState.player1.axies;
        if (slot >= 0 && slot < axies.Count && axies[slot].hasAxie && axies[slot].skillReady)
        {
            BattleEventHelper.EnqueueEvent(new SkillCastEvent(axies[slot]));
        }
    }

    public void DisplayResult(int winnerPlayerIndex)
    {
        resultText.text = winnerPlayerIndex == battleState.player1.playerIndex ? "VICTORY! The Player wins." : "DEFEAT! The Enemy wins.";
        resultPanel.SetActive(true);
    }

    public void BackToLobby()
    {
        TransitionHelper.LoadScene("Lobby");
    }

    private string SideName(PlayerState side)
    {
        return side == battleState.player1 ? "Player" : "Enemy";
    }

    private static string AxieNames(PlayerState side)
    {
        List<string> names = new List<string>();
        foreach (AxieState axieState in side.axies)
        {
            if (axieState.hasAxie)
            {
                names.Add(axieState.axie.name + " Lv" + axieState.axie.level);
            }
        }
        return string.Join(", ", names);
    }

    private static string HealthText(PlayerState side)
    {
        return "HP " + side.currentHealth + "/" + side.maxHealth + "  Shield " + side.currentShield;
    }

    private static string ResourceText(PlayerState side)
    {
        return "Moon " + side.resources[0] + "  Star " + side.resources[1] + "  Sun " + side.resources[2];
    }

    private static string BurnText(PlayerState side)
    {
        return side.IsBurning ? "Burn " + side.burnDamage : "";
    }
}
