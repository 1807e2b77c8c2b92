/*
 * Ending transition script, picked by major-prize count threshold and retirement.
 */
using UnityEngine;


[System.Serializable]
public class HaulDialog
{
    public bool Retired;
    public int MinBigItems;
    public TextAsset Script;
}
