/*
 * One enemy of a stage: the monster and its AI configuration, "block:block:block:block:skill" as
 * indexes into the block and skill AI types.
 */
using System;

[Serializable]
public class AxieStageEnemy
{
	public Axie axie;
	public string config;
}
