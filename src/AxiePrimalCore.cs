/*
 * The primal core slot of a creature; primalCoreObj is null when no core is equipped.
 */
using System;

[Serializable]
public class AxiePrimalCore
{
	public PrimalCoreObj primalCoreObj;
}
