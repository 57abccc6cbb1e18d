/*
 * What one action does, read by the effect events in turn: damage, heal, shield, burn and life
 * steal amounts, a shield break factor, resources gained, destroyed, stolen and converted, gems to
 * break on the board, and whether it triggers cards, ends the turn or gives input back.
 */
using System.Collections.Generic;

public class BattleActionResult
{
	public PlayerState sourcePlayer;
	public PlayerState targetPlayer;
	public int attackDamage;
	public int healAmount;
	public int shieldAmount;
	public int burnDamage;
	public int stealHealthDamage;
	public int stealHealthHeal;
	public float breakShieldFactor;
	public bool isCritical;
	public bool isDodged;
	public bool ignoreDefense;
	public bool shouldTrigger;
	public bool endsTurn;
	public bool enableInputOnEnd;
	public BoardModifier gainResources;
	public BoardModifier destroyResources;
	public BoardModifier breakBoardGems;
	public BoardModifier crushedBoardGems;
	public List<BoardModifier> stealResourcesReduce = new List<BoardModifier>();
	public List<BoardModifier> stealResourcesGain = new List<BoardModifier>();
	public List<BoardModifier> convertResourcesReduce = new List<BoardModifier>();
	public List<BoardModifier> convertResourcesGain = new List<BoardModifier>();
}
