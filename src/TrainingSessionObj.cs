/*
 * A training session's rewards: the base exp and the bonus exp on top of it.
 */
using System;

[Serializable]
public class TrainingSessionObj
{
	public int expReward;
	public int bonusExpReward;
}
