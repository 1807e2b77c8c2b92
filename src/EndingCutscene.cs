/*
 * An ending qualifies only when every QualifyingItems prize name is in the given list, so an empty
 * array always qualifies.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EndingCutscene
{
    public string Name;
    public PrizeParent[] QualifyingItems;
    public TextAsset Script;

    public bool Qualifies(List<string> prizes)
    {
        foreach (PrizeParent prize in QualifyingItems)
        {
            if (!prizes.Contains(prize.PrizeName)) { return false; }
        }
        return true;
    }
}
