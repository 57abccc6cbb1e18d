/*
 * Nine creature classes valued 0 to 8, with None last at 9.
 */
using System;
using System.Runtime.CompilerServices;

[Serializable]
public enum AxieClass
{
	Plant,
	Reptile,
	Dusk,
	Beast,
	Bug,
	Mech,
	Aquatic,
	Bird,
	Dawn,
	None
}
