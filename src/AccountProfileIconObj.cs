/*
 * Records that a wallet owns a profile icon, along with a timestamp.
 */
using System;
using UnityEngine;

[Serializable] 
public class AccountProfileIconObj 
{
	public string id;
	public string accountWalletID;
	public string profileIconId;
	public long timestamp;
}
