/// <summary>
/// Five node states from Locked at 0 to Claimed at 4, declared in that order.
/// </summary>
public enum EventQuestNodeState
{
	Locked,
	SequenceLocked,
	InProgress,
	Claimable,
	Claimed
}
