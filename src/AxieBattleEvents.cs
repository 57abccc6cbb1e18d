/*
 * Battle events are run through a queue, each with StartEvent, ProgressEvent, EndEvent and a
 * conversion to a log entry. An event either completes inside StartEvent, or sets Progressing,
 * starts the controller's battle timer and completes in ProgressEvent once the timer stops.
 * BattleActionEvent fans one action result out into a fixed sequence of effect events that all
 * share and mutate the same BattleActionResult. Almost every event first checks controller.isEnded
 * and completes with no effect, so a battle that ends mid-sequence simply drains the rest.
 * Follow-up trigger events are queued through EnqueueImmediateEvent.
 */
using UnityEngine;
using System;

[Serializable]
public class AddComboEvent : BattleEvent
{
    public int count;

    public AddComboEvent(int comboCount)
    {
        count = comboCount;
    }

    /// <summary>
    /// Adds the combo count, refreshes the combo display and finishes in the same call.
    /// </summary>
    public override bool StartEvent(AxieBattleController controller)
    {
        controller.battleState.AddCombo(count);
        controller.uiController.RefreshCombo();
        status = BattleEventStatus.Completed;
        return true;
    }
}

[Serializable]
public class BattleActionEndEvent : BattleEvent
{
    public BattleActionResult actionResult;

    public BattleActionEndEvent(BattleActionResult result)
    {
        actionResult = result;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        // When board gems were crushed (crushedBoardGems set by BreakBoardGemsEvent), the event
        // neither ends the turn nor re-enables input. endsTurn takes precedence over
        // enableInputOnEnd.
        if (!controller.isEnded && actionResult.crushedBoardGems == null)
        {
            if (actionResult.endsTurn)
            {
                BattleEventHelper.EnqueueEvent(new NextPlayerEvent());
            }
            else if (actionResult.enableInputOnEnd)
            {
                controller.battleState.EndSkillCast();
            }
        }

        status = BattleEventStatus.Completed;
        return true;
    }
}

[Serializable]
public class BattleActionEvent : BattleEvent
{
    public BattleActionResult actionResult;

    public BattleActionEvent(BattleActionResult result)
    {
        actionResult = result;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            status = BattleEventStatus.Completed;
            return true;
        }

        // Source and target are fixed here from the battle state, so every queued effect event
        // works on the players current at this point.
        actionResult.sourcePlayer = controller.battleState.currentPlayer;
        actionResult.targetPlayer = controller.battleState.targetPlayer;
        
		// The order decides how effects combine: shields break before damage, burn follows damage,
		// and the end event is queued last so it sees crushedBoardGems written by the board-break
		// event.
		BattleEventHelper.EnqueueEvent(new BreakShieldEvent(actionResult));
        BattleEventHelper.EnqueueEvent(new DamageEvent(actionResult));
        // Burn is only queued when there is burn damage; BurnEvent checks the same condition
        // again.
        if (actionResult.burnDamage > 0)
        {
            BattleEventHelper.EnqueueEvent(new BurnEvent(actionResult));
        }
		BattleEventHelper.EnqueueEvent(new StealHealthEvent(actionResult));
		BattleEventHelper.EnqueueEvent(new HealEvent(actionResult));
		BattleEventHelper.EnqueueEvent(new ShieldEvent(actionResult));
		BattleEventHelper.EnqueueEvent(new GainResourcesEvent(actionResult, true));
		BattleEventHelper.EnqueueEvent(new ConvertResourcesEvent(actionResult));
		BattleEventHelper.EnqueueEvent(new StealResourcesEvent(actionResult));
		BattleEventHelper.EnqueueEvent(new DestroyResourcesEvent(actionResult));
		BattleEventHelper.EnqueueEvent(new BreakBoardGemsEvent(actionResult));
		BattleEventHelper.EnqueueEvent(new BattleActionEndEvent(actionResult));

        status = BattleEventStatus.Completed;
        return true;
    }
}

[Serializable]
public class BattleEndGameEvent : BattleEvent
{
	public override bool StartEvent(AxieBattleController controller)
    {
		controller.EndGame();
        status = BattleEventStatus.Completed;
        return true;
    }
}

[Serializable]
public abstract class BattleEvent : BattleEventBase
{
    /// <summary>
    /// Completed or Progressing, set by every StartEvent and ProgressEvent override in this file.
    /// </summary>
    public BattleEventStatus status;
    /// <summary>
    /// Assigned only by the base implementations; overrides that skip base calls leave it unset.
    /// </summary>
    public AxieBattleController controller;

    /// <summary>
    /// The default is a timed event: StartEvent returns false with Progressing, and the default
    /// ProgressEvent completes on its first call.
    /// </summary>
    public virtual bool StartEvent(AxieBattleController controller)
    {
        this.controller = controller;
        status = BattleEventStatus.Progressing;
        return false;
    }

    public virtual bool ProgressEvent(AxieBattleController controller)
    {
        this.controller = controller;
        status = BattleEventStatus.Completed;
        return true;
    }

    public virtual void EndEvent(AxieBattleController controller)
    {
		this.controller = controller;

	}

    /// <summary>
    /// Returning null means the event contributes no log entry.
    /// </summary>
    public virtual EventStateLog ConvertToEventStateLog()
    {
        return null;
    }
}

[Serializable]
public class BreakBoardGemsEvent : BattleEvent
{
	public BattleActionResult actionResult;

	public BreakBoardGemsEvent(BattleActionResult result)
	{
		actionResult = result;
	}

	public override bool StartEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
			status = BattleEventStatus.Completed;
			return true;
		}

		// The board result is stored on the shared action result; the banner only shows when the
		// board reports crushed gems.
		if(actionResult.breakBoardGems != null && actionResult.breakBoardGems.HasValues())
		{
			actionResult.crushedBoardGems = controller.battleState.board.BreakGems(actionResult.breakBoardGems);
			if (actionResult.crushedBoardGems != null)
			{
				controller.uiController.DisplayAction("CRUSH GEMS");
			}
		}
		status = BattleEventStatus.Completed;
		return true;
	}

    public override EventStateLog ConvertToEventStateLog()
    {
		// Logs only when gems were actually crushed, using the crushed amounts rather than the
		// requested ones.
		if (actionResult.crushedBoardGems != null)
		{
			return new EventStateLog
			{
				eventType = BattleEventType.BreakBoardGems.ToString(),
				sourcePlayerIndex = actionResult.sourcePlayer.playerIndex,
				targetPlayerIndex = actionResult.targetPlayer.playerIndex,
				resultPositiveSource = actionResult.crushedBoardGems.gemModifiers
			};
		}
		else
		{
			return null;
		}
    }
}

[Serializable]
public class BreakShieldEvent : BattleEvent
{
	public BattleActionResult actionResult;
    /// <summary>
    /// Seconds the battle timer runs before the shield-break triggers fire.
    /// </summary>
    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;

	public BreakShieldEvent(BattleActionResult result)
	{
		actionResult = result;
	}

	public override bool StartEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
			status = BattleEventStatus.Completed;
			return true;
		}

		// A positive factor counts one shield break for the source, applies the factor to the
		// target and then waits for the timer.
		if (actionResult.breakShieldFactor > 0)
        {
            controller.uiController.DisplayAction("SHIELDBREAK", actionResult.sourcePlayer);
            actionResult.sourcePlayer.playerBreakShield++;
            actionResult.targetPlayer.ReceiveShieldBreak(actionResult.breakShieldFactor);
            controller.battleTimer.StartTimer(delay);
            status = BattleEventStatus.Progressing;
            return false;
        }

        status = BattleEventStatus.Completed;
        return true;
    }

    public override bool ProgressEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
			status = BattleEventStatus.Completed;
			return true;
		}

		if (!controller.battleTimer.running)
        {
            // Triggers are queued only after the timer stops, and only when the action asks for
            // them: BreakShield for the source, then ReceiveShieldBreak for the target.
            if (actionResult.shouldTrigger)
            {
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.BreakShield, actionResult.sourcePlayer, actionResult.targetPlayer));
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.ReceiveShieldBreak, actionResult.targetPlayer, actionResult.sourcePlayer));
            }
            status = BattleEventStatus.Completed;
            return true;
        }

        return false;
    }

    public override EventStateLog ConvertToEventStateLog()
    {
        if (actionResult.breakShieldFactor > 0)
        {
            EventStateLog log = new EventStateLog();
            log.eventType = BattleEventType.BreakShield.ToString();
            log.sourcePlayerIndex = actionResult.sourcePlayer.playerIndex;
            log.targetPlayerIndex = actionResult.targetPlayer.playerIndex;
			// The factor is stored as a whole percent: 0.35 becomes 35.
			log.resultNegativeTarget = new int[] { Mathf.RoundToInt(actionResult.breakShieldFactor * 100)};
			return log;
		}
		else
		{
			return null;
		}
    }
}

[Serializable]
public class BurnEvent : BattleEvent
{
    /// <summary>
    /// BurnEvent has no timer; it finishes inside StartEvent.
    /// </summary>
    private readonly BattleActionResult actionResult;

    public BurnEvent(BattleActionResult result)
    {
        actionResult = result;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        // Completed is set up front, so every return path leaves the event finished.
        status = BattleEventStatus.Completed;
        if (controller.isEnded){
            return true;
        }
        // Burn is first added to the target, then one installment of it resolves at once.
        if (actionResult.burnDamage > 0)
        {
            actionResult.targetPlayer.AddBurn(actionResult.burnDamage);
            ResolveTick(controller, actionResult.sourcePlayer, actionResult.targetPlayer);
        }
        return true;
    }

    /// <summary>
    /// Static, so one burn installment can be resolved without a BurnEvent instance. Returns true
    /// only when the burn leaves the target at 0 health or less.
    /// </summary>
    public static bool ResolveTick(
        AxieBattleController controller,
        PlayerState source,
        PlayerState target)
    {
        // A zero installment returns false without logging or touching the UI.
        int damage = target.SpendBurnInstallment();
        if (damage == 0){
            return false;
        }
        // Captured before the damage so the shield loss can be logged as a difference.
        int oldShield = target.currentShield;
        int healthDamage = target.ReceiveBurnDamage(damage);
        BattleState battleState = controller.battleState;
        // The log holds the installment, the shield lost and the health lost. [5, 3, 2] reads as 5
        // burn, with 3 taken off the shield and 2 off health.
        battleState.LogTurnEvent(new EventStateLog
        {
            eventType = BattleEventType.Burn.ToString(),
            sourcePlayerIndex = source.playerIndex,
            targetPlayerIndex = target.playerIndex,
            resultNegativeTarget = new[]
            {
                damage,
                oldShield - target.currentShield,
                healthDamage
            }
        });
        // A lethal burn closes the turn log before starting the end of the game with the burned
        // player as the argument.
        bool burnKilled = target.currentHealth <= 0;
        if (burnKilled){
            controller.battleState.LogEndTurn();
            controller.InitiateEndGame(target);
        }
        controller.uiController.SyncBurnStatus();
        return burnKilled;
    }
}

[Serializable]
public class CheckGemFlooredEvent : BattleEvent
{
    /// <summary>
    /// StartEvent leaves the status at Progressing; only EndEvent can complete it.
    /// </summary>
    public override bool StartEvent(AxieBattleController controller)
    {
        status = BattleEventStatus.Progressing;
        return true;
    }

    /// <summary>
    /// Once the board reports every gem floored, ExplodeGemsEvent is queued and the event
    /// completes. Otherwise the status stays Progressing.
    /// </summary>
    public override void EndEvent(AxieBattleController controller)
    {
        if (controller.battleState.board.CheckAllGemFloored())
        {
            BattleEventHelper.EnqueueEvent(new ExplodeGemsEvent());
            status = BattleEventStatus.Completed;
        }
    }
}

[Serializable]
public class ConsumeResourcesEvent : BattleEvent
{
    public BoardModifier resources;
    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;

    public ConsumeResourcesEvent(BoardModifier modifier)
    {
        resources = modifier;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
			status = BattleEventStatus.Completed;
			return true;
		}

		controller.uiController.DisplayAction("IT'S SHOWTIME!");
        // Reduces the current player's resources from the battle state, not from an action result,
        // then waits for the timer.
        controller.battleState.currentPlayer.ReduceResources(resources);
        controller.battleTimer.StartTimer(delay);
        status = BattleEventStatus.Progressing;
        return false;
    }

    public override bool ProgressEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
			status = BattleEventStatus.Completed;
			return true;
		}

		if (!controller.battleTimer.running)
        {
            status = BattleEventStatus.Completed;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads the stored controller field rather than a parameter, and always returns a log entry.
    /// </summary>
    public override EventStateLog ConvertToEventStateLog()
    {
        return new EventStateLog
        {
            eventType = BattleEventType.ConsumeResources.ToString(),
            sourcePlayerIndex = controller.battleState.currentPlayer.playerIndex,
            targetPlayerIndex = controller.battleState.targetPlayer.playerIndex,
            resultNegativeSource = resources.gemModifiers
        };
    }
}

[Serializable]
public class ConvertResourcesEvent : BattleEvent
{
    public BattleActionResult actionResult;
    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;
    /// <summary>
    /// Position in the paired reduce and gain lists of the conversion being handled.
    /// </summary>
    public int processingIndex;
    /// <summary>
    /// True while the timer for the current conversion is running.
    /// </summary>
    public bool processing;
    /// <summary>
    /// Running totals of what was actually removed and gained across all conversions, used for the
    /// single log entry.
    /// </summary>
    private BoardModifier totalResourceReduce;
    private BoardModifier totalResourceGain;
    
    public ConvertResourcesEvent(BattleActionResult result)
    {
        actionResult = result;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
			status = BattleEventStatus.Completed;
			return true;
        }

        // Both lists must be non-empty. The gain list is indexed with the same processingIndex, so
        // it needs at least as many entries as the reduce list.
        if (actionResult.convertResourcesReduce.Count > 0 &&
            actionResult.convertResourcesGain.Count > 0)
        {
            totalResourceReduce = new BoardModifier();
            totalResourceGain = new BoardModifier();
            processingIndex = 0;
            processing = false;
            status = BattleEventStatus.Progressing;
            return false;
        }

        status = BattleEventStatus.Completed;
        return true;
    }

    public override bool ProgressEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            status = BattleEventStatus.Completed;
            return true;
        }

		// Each conversion takes two phases: one call applies it and starts the timer, and a later
		// call after the timer stops advances the index. So every pair costs at least two
		// ProgressEvent calls.
		if (processing)
        {
            if (!controller.battleTimer.running)
            {
                processingIndex++;
                processing = false;
                return false;
            }
        }
        else if (actionResult.convertResourcesReduce.Count > processingIndex)
        {
			// The entries are modified in place, so the clamped amounts stay on the shared action
			// result.
			var convertResourcesReduce = actionResult.convertResourcesReduce[processingIndex];
			var convertResourcesGain = actionResult.convertResourcesGain[processingIndex];

			// Holds the source's amount of the first gem type being reduced; it keeps its starting
			// value when no reduce entry is positive.
			var sourceResourceAmount = 1000;
			for (var i = 0; i < 3; i++)
			{
				// Only the first positive type among the three is clamped.
				if (convertResourcesReduce.gemModifiers[i] > 0)
				{
					sourceResourceAmount = actionResult.sourcePlayer.resources[i];
					// The reduction is capped at what the source holds: a reduce of 5 with 3 held
					// becomes 3.
					convertResourcesReduce.gemModifiers[i] = Mathf.Clamp(convertResourcesReduce.gemModifiers[i], 0, sourceResourceAmount);
					break;
				}
			}

			for (var i = 0; i < 3; i++)
			{
				if (convertResourcesGain.gemModifiers[i] > 0)
				{
					// The first positive gain is doubled and capped at twice the held amount. With
					// 3 held, a gain of 4 becomes min(8, 6) = 6.
					convertResourcesGain.gemModifiers[i] = Mathf.Clamp(convertResourcesGain.gemModifiers[i] * 2, 0, sourceResourceAmount * 2);
					break;
				}
			}
		

            controller.uiController.DisplayAction("CONVERT", actionResult.sourcePlayer);
            // The reduction is applied before the gain, and the gain always uses the multiplying
            // path.
            actionResult.sourcePlayer.ReduceResources(convertResourcesReduce);
            actionResult.sourcePlayer.GainResources(convertResourcesGain, true);
            totalResourceReduce.MergeModifier(convertResourcesReduce);
            totalResourceGain.MergeModifier(convertResourcesGain);
            controller.battleTimer.StartTimer(delay);
            processing = true;
        }
        else
        {
            status = BattleEventStatus.Completed;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns null when StartEvent never initialised the totals.
    /// </summary>
    public override EventStateLog ConvertToEventStateLog()
    {
        if (actionResult.convertResourcesReduce.Count > 0 &&
            actionResult.convertResourcesGain.Count > 0 &&
            totalResourceReduce != null && totalResourceGain != null)
        {
            return new EventStateLog
            {
                eventType = BattleEventType.ConvertResources.ToString(),
                sourcePlayerIndex = actionResult.sourcePlayer.playerIndex,
                targetPlayerIndex = actionResult.targetPlayer.playerIndex,
                resultNegativeSource = totalResourceReduce.gemModifiers,
                resultPositiveSource = totalResourceGain.gemModifiers
            };
        }
        else
        {
            return null;
        }
    }
}

[Serializable]
public class DamageEvent : BattleEvent
{
    public BattleActionResult actionResult;
    public float delay = TimerConstants.SHORT_BATTLE_EVENT_DURATION;

    public DamageEvent(BattleActionResult result)
    {
        actionResult = result;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            status = BattleEventStatus.Completed;
            return true;
        }
        if (actionResult.attackDamage > 0)
        {
            controller.uiController.DisplayAction("ATTACK", actionResult.sourcePlayer);

            // Defense negation is worked out first and passed in together with the critical and
            // dodge flags already set on the action result.
            int realDamage = actionResult.targetPlayer.CalculateDefenseNegation(actionResult.attackDamage, actionResult.ignoreDefense);
            actionResult.targetPlayer.ReceiveCalculatedDamage(actionResult.attackDamage,
				actionResult.isCritical, actionResult.isDodged, realDamage, false);

            controller.battleTimer.StartTimer(delay);
            status = BattleEventStatus.Progressing;
            return false;
        }

        status = BattleEventStatus.Completed;
        return true;
    }

    public override bool ProgressEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
			status = BattleEventStatus.Completed;
			return true;
		}

		if (!controller.battleTimer.running)
        {
            // Trigger order: Attack; DealCritical only on a critical hit; ReceiveDamage for the
            // target; Dodge only when dodged.
            if (actionResult.shouldTrigger)
            {
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.Attack, actionResult.sourcePlayer, actionResult.targetPlayer));
				if(actionResult.isCritical)
				{
					BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.DealCritical, actionResult.sourcePlayer, actionResult.targetPlayer));
				}
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.ReceiveDamage, actionResult.targetPlayer, actionResult.sourcePlayer));
                if(actionResult.isDodged)
                {
					BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.Dodge, actionResult.targetPlayer, actionResult.sourcePlayer));
				}
            }
            status = BattleEventStatus.Completed;
            return true;
        }

        return false;
    }

    public override EventStateLog ConvertToEventStateLog()
    {
        if (actionResult.attackDamage > 0)
        {
            EventStateLog log = new EventStateLog();
            log.eventType = BattleEventType.Damage.ToString();
            log.sourcePlayerIndex = actionResult.sourcePlayer.playerIndex;
            log.targetPlayerIndex = actionResult.targetPlayer.playerIndex;
            // The log stores damage, then dodged and critical as 0 or 1. A 12-damage critical hit
            // that was not dodged gives [12, 0, 1].
            log.resultNegativeTarget = new int[] { actionResult.attackDamage, actionResult.isDodged ? 1 : 0, actionResult.isCritical ? 1 : 0 };
            return log;
        }
        else
        {
            return null;
        }
    }
}

[Serializable]
public class DestroyResourcesEvent : BattleEvent
{
    public BattleActionResult actionResult;
    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;

    public DestroyResourcesEvent(BattleActionResult result)
    {
        actionResult = result;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
		
        if (controller.isEnded)
        {
			status = BattleEventStatus.Completed;
			return true;
		}

		// Resources are removed from the target, not the source.
		if (actionResult.destroyResources != null && actionResult.destroyResources.HasValues())
        {
            controller.uiController.DisplayAction("DESTROY", actionResult.sourcePlayer);
            actionResult.targetPlayer.ReduceResources(actionResult.destroyResources);
            controller.battleTimer.StartTimer(delay);
            status = BattleEventStatus.Progressing;
            return false;
        }

        status = BattleEventStatus.Completed;
        return true;
    }

    public override bool ProgressEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
			status = BattleEventStatus.Completed;
			return true;
		}

		if (!controller.battleTimer.running)
        {
            status = BattleEventStatus.Completed;
            return true;
        }

        return false;
    }

    public override EventStateLog ConvertToEventStateLog()
    {
        // resultNegativeTarget holds the destroyed amounts per gem type.
        if (actionResult.destroyResources != null && actionResult.destroyResources.HasValues())
        {
            return new EventStateLog
            {
                eventType = BattleEventType.DestroyResources.ToString(),
                sourcePlayerIndex = actionResult.sourcePlayer.playerIndex,
                targetPlayerIndex = actionResult.targetPlayer.playerIndex,
                resultNegativeTarget = actionResult.destroyResources.gemModifiers
            };
        }
        else
        {
            return null;
        }
    }
}

[Serializable]
public class EndTurnEvent : BattleEvent
{
	/// <summary>
	/// Finishes in StartEvent. NextPlayerEvent is always queued; the EndTurn trigger is queued only
	/// when there is a current player.
	/// </summary>
	public override bool StartEvent(AxieBattleController controller)
    {
        status = BattleEventStatus.Completed;
        if (controller.battleState.currentPlayer != null){
            BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(
                TriggerEventType.EndTurn,
                controller.battleState.currentPlayer,
                controller.battleState.targetPlayer));
        }
		BattleEventHelper.EnqueueEvent(new NextPlayerEvent());
		return true;
	}

    public override bool ProgressEvent(AxieBattleController controller)
    {
        return false;
	}
}

[Serializable]
public class ExplodeGemsEvent : BattleEvent
{
    public override bool StartEvent(AxieBattleController controller)
    {
        // Finishes right after the board explodes its gems, with no timer.
        controller.battleState.board.ExplodeGems();
        status = BattleEventStatus.Completed;
        return true;
    }
}

[Serializable]
public class GainResourcesEvent : BattleEvent
{
    public BattleActionResult actionResult;
    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;
    /// <summary>
    /// Passed through to GainResources; BattleActionEvent always passes true.
    /// </summary>
    public bool shouldMultiply = true;

    public GainResourcesEvent(BattleActionResult result, bool shouldMultiply = true)
    {
        actionResult = result;
        this.shouldMultiply = shouldMultiply;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
			status = BattleEventStatus.Completed;
			return true;
		}

		if (actionResult.gainResources != null && actionResult.gainResources.HasValues())
        {
            controller.uiController.DisplayAction("GAIN", actionResult.sourcePlayer);
            // Gains go to the source player and are followed by the timed wait.
            actionResult.sourcePlayer.GainResources(actionResult.gainResources, shouldMultiply);
            controller.battleTimer.StartTimer(delay);
            status = BattleEventStatus.Progressing;
            return false;
        }

        status = BattleEventStatus.Completed;
        return true;
    }

    public override bool ProgressEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
			status = BattleEventStatus.Completed;
			return true;
		}

		if (!controller.battleTimer.running)
        {
            status = BattleEventStatus.Completed;
            return true;
        }

        return false;
    }

    public override EventStateLog ConvertToEventStateLog()
    {
        if (actionResult.gainResources != null && actionResult.gainResources.HasValues())
        {
            return new EventStateLog
            {
                eventType = BattleEventType.GainResources.ToString(),
                sourcePlayerIndex = actionResult.sourcePlayer.playerIndex,
                targetPlayerIndex = actionResult.targetPlayer.playerIndex,
                resultPositiveSource = actionResult.gainResources.gemModifiers
            };
        }
        else
        {
            return null;
        }
    }
}
