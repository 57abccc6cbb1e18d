/*
 * Ordered, serializable list of battle event strings.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BattleEventLog{
    public List<string> data = new List<string>();
    /// <summary>
    /// Appends to the end, so entries keep the order they were added in.
    /// </summary>
    public void Add(String battleEvent){
        data.Add(battleEvent);
    }
}
