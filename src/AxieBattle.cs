/*
 * Defines the battle events a controller runs one at a time. It calls StartEvent once and then
 * polls ProgressEvent. Returning true with status Completed means the event is done, and returning
 * false means it must be polled again. Timed events start controller.battleTimer and finish once
 * it stops running, and most finish early as Completed when controller.isEnded is set. Effect
 * events read a shared BattleActionResult, update player stats and the display, and on finishing
 * queue TriggerEvents through BattleEventHelper. A TriggerEvent gathers matching card effects per
 * axie, and each TriggerActionEvent fans one result out into a chain of effect events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

////////////////////////////////////////////////////////
////
//// Global File for Battle Events
////
////////////////////////////////////////////////////////

[Serializable]
public class HealEvent : BattleEvent
{
    /// <summary>
    /// Shared result that TriggerActionEvent also hands to the other effect events it queues; this
    /// event only reads healAmount, the two players and shouldTrigger from it.
    /// </summary>
    public BattleActionResult actionResult;

    /// <summary>
    /// Length passed to battleTimer.StartTimer; the event stays in progress until that timer stops
    /// running.
    /// </summary>
    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;

    public HealEvent(BattleActionResult result)
    {
        actionResult = result;
    }

    /// <summary>
    /// Returns true at once when there is nothing to show, because the battle is over or healAmount
    /// is not positive. Otherwise it applies the heal right away and returns false, so the
    /// controller waits on the timer.
    /// </summary>
    public override bool StartEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            status = BattleEventStatus.Completed;
            return true;
        }

        if (actionResult.healAmount > 0)
        {
            controller.uiController.DisplayAction("HEAL UP", actionResult.sourcePlayer);
            // playerHeal keeps a running total and playerHighestHeal keeps the largest single
            // heal; heals of 20 then 30 leave a total of 50 and a highest of 30.
            actionResult.sourcePlayer.playerHeal += actionResult.healAmount;
            if (actionResult.sourcePlayer.playerHighestHeal < actionResult.healAmount)
            {
                actionResult.sourcePlayer.playerHighestHeal = actionResult.healAmount;
            }
            // Both stats record the requested healAmount before ReceiveHeal applies it.
            actionResult.sourcePlayer.ReceiveHeal(actionResult.healAmount);
            controller.battleTimer.StartTimer(delay);
            status = BattleEventStatus.Progressing;
            return false;
        }

        status = BattleEventStatus.Completed;
        return true;
    }
    /// <summary>
    /// Stays in progress until the delay timer ends; the follow-up triggers are queued only then,
    /// after the heal has been shown.
    /// </summary>
    public override bool ProgressEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            status = BattleEventStatus.Completed;
            return true;
        }

        if (!controller.battleTimer.running)
        {
            // ReceiveHeal lets the healer's cards react, and EnemyHeal swaps source and target so
            // the opponent's cards react as well.
            if (actionResult.shouldTrigger)
            {
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.ReceiveHeal, actionResult.sourcePlayer, actionResult.targetPlayer));
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.EnemyHeal, actionResult.targetPlayer, actionResult.sourcePlayer));
            }

            status = BattleEventStatus.Completed;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Logs only heals with a positive amount, matching the early return in StartEvent; null means
    /// there is no entry.
    /// </summary>
    public override EventStateLog ConvertToEventStateLog()
    {
        if (actionResult.healAmount > 0)
        {
            return new EventStateLog()
            {
                eventType = BattleEventType.Heal.ToString(),
                sourcePlayerIndex = actionResult.sourcePlayer.playerIndex,
                targetPlayerIndex = actionResult.targetPlayer.playerIndex,
                resultPositiveSource = new int[] {
                                                actionResult.healAmount
                                            }
            };
        }
        return null;
    }
}


/// <summary>
/// Instant event that sets up battle state and display in one call and completes, without the
/// isEnded check the effect events make.
/// </summary>
[Serializable]
public class InitializeBattleEvent : BattleEvent
{
    public override bool StartEvent(AxieBattleController controller)
    {
        controller.battleState.InitializeBattle(controller.uiController);
        status = BattleEventStatus.Completed;
        return true;
    }
}


/// <summary>
/// Advances to the next axie, with a staged fade of the turn indicator driven from ProgressEvent.
/// </summary>
[Serializable]
public class NextPlayerEvent : BattleEvent
{
    /// <summary>
    /// Gates the whole fade sequence; while false, ProgressEvent does nothing and returns false.
    /// </summary>
    public bool isStarted = false;

    public float fadingInDelay = TimerConstants.SHORT_BATTLE_EVENT_DURATION;

    public float stayInDelay = TimerConstants.SHORT_BATTLE_EVENT_DURATION;

    public float fadingOutDelay = TimerConstants.SHORT_BATTLE_EVENT_DURATION;

    /// <summary>
    /// Fade stage: 0 scales alpha with the timer ratio, 1 holds alpha at 1, and 2 uses the
    /// complementary ratio before the event ends.
    /// </summary>
    public int stage = 0;

    /// <summary>
    /// Completes immediately and advances to the next axie unless the battle has ended.
    /// </summary>
    public override bool StartEvent(AxieBattleController controller)
    {
        status = BattleEventStatus.Completed;

        if (!controller.isEnded)
        {
            controller.battleState.NextAxie(controller.uiController);
        }

        return true;
    }

    public override bool ProgressEvent(AxieBattleController controller)
    {
        if (isStarted && !controller.isEnded)
        {
            if (controller.battleTimer.running)
            {
                if (stage == 0)
                {
                    // currTimer is clamped into 0 to timerDuration before dividing, so alpha stays
                    // between 0 and 1; currTimer 0.3 with a duration of 0.6 gives 0.5.
                    float alpha = Mathf.Clamp(controller.battleTimer.currTimer, 0f, controller.battleTimer.timerDuration) / controller.battleTimer.timerDuration;
                    controller.uiController.SetTurnIndicatorAlpha(alpha);
                }
                else if (stage == 1)
                {
                    controller.uiController.SetTurnIndicatorAlpha(1f);
                }
                else
                {
                    // Complement of the stage 0 ratio; currTimer 0.6 with a duration of 0.6 gives
                    // 0 here, where stage 0 would give 1.
                    float alpha = Mathf.Clamp(controller.battleTimer.timerDuration - controller.battleTimer.currTimer, 0f, controller.battleTimer.timerDuration) / controller.battleTimer.timerDuration;
                    controller.uiController.SetTurnIndicatorAlpha(alpha);
                }
            }
            else
            {
                // When a timer finishes, each branch moves to the next stage and starts that
                // stage's timer; only the end of stage 2 completes the event.
                if (stage == 0)
                {
                    stage = 1;
                    // The new timer is started before alpha is computed, so the ratio uses the
                    // fresh timer's duration and current value.
                    controller.battleTimer.StartTimer(fadingOutDelay);
                    float alpha = Mathf.Clamp(controller.battleTimer.timerDuration - controller.battleTimer.currTimer, 0f, controller.battleTimer.timerDuration) / controller.battleTimer.timerDuration;
                    controller.uiController.SetTurnIndicatorAlpha(alpha);
                }
                else if (stage == 1)
                {
                    stage = 2;
                    controller.battleTimer.StartTimer(stayInDelay);
                }
                else
                {
                    // Ending the sequence hides the indicator with alpha 0 and then advances to
                    // the next axie.
                    status = BattleEventStatus.Completed;
                    controller.uiController.SetTurnIndicatorAlpha(0);
                    controller.battleState.NextAxie(controller.uiController);
                    return true;
                }
            }
        }
        return false;
    }
}

/// <summary>
/// Instant board refresh that completes in one call and does not check isEnded.
/// </summary>
[Serializable]
public class RestoreGemsEvent : BattleEvent
{
    public override bool StartEvent(AxieBattleController controller)
    {
        controller.battleState.board.RestoreGems();
        status = BattleEventStatus.Completed;
        return true;
    }
}

[Serializable]
public class ShieldEvent : BattleEvent
{
    /// <summary>
    /// Read for shieldAmount, the players and shouldTrigger; the same object may also drive the
    /// other effect events queued from one trigger result.
    /// </summary>
    public BattleActionResult actionResult;

    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;

    public ShieldEvent(BattleActionResult result)
    {
        actionResult = result;
    }

    /// <summary>
    /// Mirrors HealEvent: it shows, records and applies the shield at once, then waits on the
    /// timer, or completes immediately when the battle is over or shieldAmount is not positive.
    /// </summary>
    public override bool StartEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            status = BattleEventStatus.Completed;
            return true;
        }

        if (actionResult.shieldAmount > 0)
        {
            controller.uiController.DisplayAction("SHIELD UP", actionResult.sourcePlayer);
            // playerShield accumulates every shield gained and playerHighestShield keeps the
            // biggest single one, both from the requested amount.
            actionResult.sourcePlayer.playerShield += actionResult.shieldAmount;
            if (actionResult.sourcePlayer.playerHighestShield < actionResult.shieldAmount)
            {
                actionResult.sourcePlayer.playerHighestShield = actionResult.shieldAmount;
            }
            actionResult.sourcePlayer.GainShield(actionResult.shieldAmount);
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
            // ReceiveShield checks the shielded side's cards, and EnemyShield, with the roles
            // swapped, checks the opponent's cards.
            if (actionResult.shouldTrigger)
            {
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.ReceiveShield, actionResult.sourcePlayer, actionResult.targetPlayer));
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.EnemyShield, actionResult.targetPlayer, actionResult.sourcePlayer));
            }

            status = BattleEventStatus.Completed;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns null when no shield was gained, so zero-amount events leave no log entry.
    /// </summary>
    public override EventStateLog ConvertToEventStateLog()
    {
        if (actionResult.shieldAmount > 0)
        {
            return new EventStateLog()
            {
                eventType = BattleEventType.Shield.ToString(),
                sourcePlayerIndex = actionResult.sourcePlayer.playerIndex,
                targetPlayerIndex = actionResult.targetPlayer.playerIndex,
                resultPositiveSource = new int[] {
                                                actionResult.shieldAmount
                                            }
            };
        }
        return null;
    }
}


[Serializable]
public class SkillCastEvent : BattleEvent
{
    /// <summary>
    /// Axie whose skill is started; the cast itself is handled by battleState.
    /// </summary>
    public AxieState axieState;

    public SkillCastEvent(AxieState axie)
    {
        axieState = axie;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        // The cast is skipped once the battle has ended, but the event still completes so the
        // queue moves on.
        if (!controller.isEnded)
        {
            controller.battleState.InitiateSkillCast(axieState);
        }
        status = BattleEventStatus.Completed;
        return true;
    }
}


/// <summary>
/// Instant event that asks the board to spawn gems and completes without checking isEnded.
/// </summary>
[Serializable]
public class SpawnGemsEvent : BattleEvent
{
    public override bool StartEvent(AxieBattleController controller)
    {
        controller.battleState.board.SpawnGems();
        status = BattleEventStatus.Completed;
        return true;
    }
}

[Serializable]
public class StealHealthEvent : BattleEvent
{
    /// <summary>
    /// Supplies stealHealthDamage, stealHealthHeal, ignoreDefense, the players and shouldTrigger.
    /// </summary>
    public BattleActionResult actionResult;

    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;

    public StealHealthEvent(BattleActionResult result)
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

        // Runs when either amount is positive, so a drain with zero heal still shows LIFESTEAL and
        // waits on the timer.
        if (actionResult.stealHealthDamage > 0 || actionResult.stealHealthHeal > 0)
        {
            controller.uiController.DisplayAction("LIFESTEAL", actionResult.sourcePlayer);

            // The defense-adjusted damage is worked out first and passed, together with the raw
            // damage, into ReceiveCalculatedDamage.
            int realDamage = actionResult.targetPlayer.CalculateDefenseNegation(actionResult.stealHealthDamage, actionResult.ignoreDefense);

            // The heal is capped by the value ReceiveCalculatedDamage returns. A return of 12 with
            // stealHealthHeal 20 heals 12, and a return of 25 heals 20.
            int healAmount = Mathf.Min(actionResult.targetPlayer.ReceiveCalculatedDamage(actionResult.stealHealthDamage, false, false, realDamage, true), actionResult.stealHealthHeal);
            if (healAmount > 0)
            {
                // Only the running playerHeal total is updated here, not playerHighestHeal, and
                // nothing is healed when the capped amount is zero or less.
                actionResult.sourcePlayer.playerHeal += healAmount;
                actionResult.sourcePlayer.ReceiveHeal(healAmount);
            }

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
            // LifeSteal fires for the stealer, and ReceiveLifeSteal fires for the drained side
            // with the roles swapped.
            if (actionResult.shouldTrigger)
            {
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.LifeSteal, actionResult.sourcePlayer, actionResult.targetPlayer));
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.ReceiveLifeSteal, actionResult.targetPlayer, actionResult.sourcePlayer));
            }

            status = BattleEventStatus.Completed;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The entry records the requested stealHealthHeal and stealHealthDamage from the result, not
    /// the capped healAmount worked out in StartEvent.
    /// </summary>
    public override EventStateLog ConvertToEventStateLog()
    {
        if (actionResult.stealHealthDamage > 0 || actionResult.stealHealthHeal > 0)
        {
            return new EventStateLog()
            {
                eventType = BattleEventType.StealHealth.ToString(),
                sourcePlayerIndex = actionResult.sourcePlayer.playerIndex,
                targetPlayerIndex = actionResult.targetPlayer.playerIndex,
                resultPositiveSource = new int[] {
                                                actionResult.stealHealthHeal
                                            },
                resultNegativeTarget = new int[] {
                                                actionResult.stealHealthDamage
                                            }
            };
        }
        return null;
    }
}


[Serializable]
public class StealResourcesEvent : BattleEvent
{
    /// <summary>
    /// Entry n of stealResourcesReduce and entry n of stealResourcesGain together describe one
    /// steal step.
    /// </summary>
    public BattleActionResult actionResult;

    /// <summary>
    /// Running sums of every clamped step, created only when StartEvent takes the progressing
    /// branch; they stay null otherwise, and the log method checks for that.
    /// </summary>
    private BoardModifier totalResourceReduce;
    private BoardModifier totalResourceGain;

    /// <summary>
    /// Index of the current steal step; processing is true while that step's timer runs.
    /// </summary>
    public int processingIndex;
    public bool processing;

    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;

    public StealResourcesEvent(BattleActionResult result)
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

        // Both lists must be non-empty. ProgressEvent reads the gain list at every index of the
        // reduce list, so gain needs at least as many entries.
        if (actionResult.stealResourcesReduce.Count > 0 && actionResult.stealResourcesGain.Count > 0)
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

        // Two phases per step: one call applies the step and starts the timer, and a later call
        // after the timer stops advances the index. Returning false lets the next step start on
        // the following poll.
        if (processing)
        {
            if (!controller.battleTimer.running)
            {
                processingIndex++;
                processing = false;
                return false;
            }
        }
        else if (actionResult.stealResourcesReduce.Count > processingIndex)
        {
            BoardModifier reduce = actionResult.stealResourcesReduce[processingIndex];
            BoardModifier gain = actionResult.stealResourcesGain[processingIndex];

            // Cap applied to the gain; it keeps its initial value when no reduce slot is positive.
            int targetResourceAmount = 1000;
            // Only the first of the three gem slots with a positive reduce is clamped to what the
            // target holds, and the loop then stops. A reduce of [0,5,0] against a target holding
            // 3 in slot 1 becomes [0,3,0].
            for (int i = 0; i < 3; ++i)
            {
                if (reduce.gemModifiers[i] > 0)
                {
                    targetResourceAmount = actionResult.targetPlayer.resources[i];
                    // The clamp writes into the gemModifiers array of the list entry, so
                    // actionResult itself keeps the clamped amounts.
                    reduce.gemModifiers[i] = Mathf.Clamp(reduce.gemModifiers[i], 0, targetResourceAmount);
                    break;
                }
            }

            // The first positive gain slot is clamped to the same cap even when it is a different
            // slot, so in the example above a gain of [4,0,0] becomes [3,0,0].
            for (int i = 0; i < 3; ++i)
            {
                if (gain.gemModifiers[i] > 0)
                {
                    gain.gemModifiers[i] = Mathf.Clamp(gain.gemModifiers[i], 0, targetResourceAmount);
                    break;
                }
            }

            controller.uiController.DisplayAction("STEAL", actionResult.sourcePlayer);
            actionResult.targetPlayer.ReduceResources(reduce);
            actionResult.sourcePlayer.GainResources(gain, false);
            // Totals are merged after each step is applied and feed the log entry.
            this.totalResourceReduce.MergeModifier(reduce);
            this.totalResourceGain.MergeModifier(gain);
            controller.battleTimer.StartTimer(delay);
            processing = true;
        }
        else
        {
            // Every step in the reduce list has run.
            status = BattleEventStatus.Completed;
            return true;
        }
        return false;
    }

    public override EventStateLog ConvertToEventStateLog()
    {
        // A log entry needs both lists non-empty and both totals created, which happens only when
        // StartEvent entered the progressing branch.
        if (actionResult.stealResourcesReduce.Count > 0 &&
            actionResult.stealResourcesGain.Count > 0 &&
            totalResourceGain != null)
        {
            if (totalResourceReduce != null)
            {
                return new EventStateLog()
                {
                    eventType = BattleEventType.StealResources.ToString(),
                    sourcePlayerIndex = actionResult.sourcePlayer.playerIndex,
                    targetPlayerIndex = actionResult.targetPlayer.playerIndex,
                    resultPositiveSource = totalResourceGain.gemModifiers,
                    resultNegativeTarget = totalResourceReduce.gemModifiers
                };
            }
        }
        return null;
    }
}


[Serializable]
public class TriggerActionEvent : BattleEvent
{
    /// <summary>
    /// Result produced for one axie's triggers; its players are overwritten in StartEvent.
    /// </summary>
    public BattleActionResult actionResult;

    public PlayerState sourcePlayerState;

    public PlayerState targetPlayerState;

    public TriggerActionEvent(BattleActionResult result, PlayerState sourcePlayer, PlayerState targetPlayer)
    {
        actionResult = result;
        sourcePlayerState = sourcePlayer;
        targetPlayerState = targetPlayer;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            status = BattleEventStatus.Completed;
            return true;
        }

        // The players are set before the fan-out because every queued event reads them from this
        // one shared result object.
        actionResult.sourcePlayer = sourcePlayerState;
        actionResult.targetPlayer = targetPlayerState;

        // Each effect event gets the same result and decides for itself whether there is work to
        // do; the effect events defined here complete at once when their amount is not positive.
        BattleEventHelper.EnqueueImmediateEvent(new DestroyResourcesEvent(actionResult));
        BattleEventHelper.EnqueueImmediateEvent(new StealResourcesEvent(actionResult));
        BattleEventHelper.EnqueueImmediateEvent(new ConvertResourcesEvent(actionResult));
        BattleEventHelper.EnqueueImmediateEvent(new GainResourcesEvent(actionResult, true));
        BattleEventHelper.EnqueueImmediateEvent(new ShieldEvent(actionResult));
        BattleEventHelper.EnqueueImmediateEvent(new HealEvent(actionResult));
        BattleEventHelper.EnqueueImmediateEvent(new StealHealthEvent(actionResult));

        // Burn is the only effect filtered here, by burnDamage greater than zero.
        if (actionResult.burnDamage > 0)
        {
            BattleEventHelper.EnqueueImmediateEvent(new BurnEvent(actionResult));
        }

        BattleEventHelper.EnqueueImmediateEvent(new DamageEvent(actionResult));
        BattleEventHelper.EnqueueImmediateEvent(new BreakShieldEvent(actionResult));

        // Completes at once, since the queued events carry out the work.
        status = BattleEventStatus.Completed;
        return true;
    }
}


[Serializable]
public class TriggerEvent : BattleEvent
{
    /// <summary>
    /// Trigger condition that each card effect is checked against through TriggerEvaluateHelper.
    /// </summary>
    public TriggerEventType triggerEventType;

    public PlayerState sourcePlayerState;

    public PlayerState targetPlayerState;

    /// <summary>
    /// One combined result per axie with at least one matching effect; filled in StartEvent and
    /// turned into TriggerActionEvents in ProgressEvent.
    /// </summary>
    public List<BattleActionResult> triggerActionResults;

    public float delay = TimerConstants.SHORT_BATTLE_EVENT_DURATION;

    public TriggerEvent(TriggerEventType eventType, PlayerState sourcePlayer, PlayerState targetPlayer)
    {
        triggerEventType = eventType;
        sourcePlayerState = sourcePlayer;
        targetPlayerState = targetPlayer;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            status = BattleEventStatus.Completed;
            return true;
        }

        bool hasTriggerForDisplay = false;
        // Rebuilt on every start, so results from an earlier run are not replayed.
        triggerActionResults = new List<BattleActionResult>();

        foreach (var axie in sourcePlayerState.axies)
        {
            if (!axie.hasAxie)
            {
                continue;
            }
            List<TriggerSkillEffectBase> triggers = new List<TriggerSkillEffectBase>();
            foreach (Part part in axie.axie.parts)
            {
                // Parts on cooldown are skipped entirely. A match puts the part on cooldown, yet
                // the inner loop still checks that part's remaining effects, so several effects of
                // one part can fire in the same event while later events skip the part.
                if (!part.axieSkill.onCooldown)
                {
                    foreach (TriggerSkillEffectBase triggerEffect in part.GetAxieSkillBase(axie.axie.isMonster).triggerEffects)
                    {
                        if (TriggerEvaluateHelper.EvaluateTrigger(triggerEventType, triggerEffect))
                        {
                            part.axieSkill.onCooldown = true;
                            // The attack animation needs a mixerController; matching and
                            // cooldown happen either way.
                            if (axie.hasAxie && axie.mixerController != null)
                            {
                                axie.mixerController.PlayAttack();
                            }
                            triggers.Add(triggerEffect);
                        }
                    }
                }
            }

            // All matched effects of one axie are combined in a single call, which also receives
            // the battle state's damageModifier.
            if (triggers.Count > 0)
            {
                // Calculate trigger results
                BattleActionResult triggerResult = axie.CalculateTriggerEventResult(
                                                                                triggers,
                                                                                sourcePlayerState,
                                                                                targetPlayerState,
                                                                                controller.battleState.damageModifier
                                                                            );

                triggerActionResults.Add(triggerResult);
                hasTriggerForDisplay = true;

            }
        }

        // One TRIGGER display covers the whole event, however many axies matched.
        if (hasTriggerForDisplay)
        {
            controller.uiController.DisplayAction("TRIGGER", sourcePlayerState);
            controller.battleTimer.StartTimer(delay);
            status = BattleEventStatus.Progressing;
            return false;
        }
        else
        {
            status = BattleEventStatus.Completed;
            return true;
        }
    }
    public override bool ProgressEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            status = BattleEventStatus.Completed;
            return true;
        }

        // Follow-up events are queued only after the display delay, one per result, each with the
        // same source and target players.
        if (!controller.battleTimer.running)
        {
            foreach (var result in triggerActionResults)
            {
                BattleEventHelper.EnqueueImmediateEvent(new TriggerActionEvent(
                                                                result,
                                                                sourcePlayerState,
                                                                targetPlayerState
                                                        ));
            }

            status = BattleEventStatus.Completed;
            return true;
        }
        return false;
    }
}
