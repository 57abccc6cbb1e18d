/*
 * Lobby area bit flags; Team | Quests gives 2 + 8 = 10, and All, -1, sets every bit.
 */
using System;

[Flags]
public enum LobbyUiScope
{
	None = 0,
	Header = 1,
	Team = 2,
	DailyLogin = 4,
	Quests = 8,
	Items = 0x10,
	Shop = 0x20,
	Forge = 0x40,
	Profile = 0x80,
	Mailbox = 0x100,
	Marketplace = 0x200,
	Dojo = 0x400,
	Explore = 0x800,
	Season = 0x1000,
	All = -1
}
