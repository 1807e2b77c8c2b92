/*
 * Holds progress and settings that GameManager saves as JSON. Its string arrays act as sets: each
 * update copies one to a list, appends only new non-empty names, and stores it back as an array.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[System.Serializable]
public class SaveData
{
    public string[] IntrosSeen = new string[0];
    public string[] SpecialItemsWon = new string[0];
    public string[] EndingsSeen = new string[0];

    public float TextSpeed = 1f;
    public float MusicVolume = 1f;
    public float SFXVolume = 1f;
    public int StartingTokens = 5;
    public bool PlaySpeechBeeps = true;

    public void UpdateWithIntroSeen(string introName)
    {
        List<string> finalList = IntrosSeen.ToList();
        if (!string.IsNullOrEmpty(introName) && !finalList.Contains(introName))
        {
            finalList.Add(introName);
        }

        IntrosSeen = finalList.ToArray();
    }

    public void UpdateWithPlayData(List<string> prizesWon, string endingShown)
    {
        List<string> finalPrizesList = SpecialItemsWon.ToList();
        // Names keep the order they were first won, and duplicates within prizesWon are added
        // once.
        foreach (string prize in prizesWon)
        {
            if (!string.IsNullOrEmpty(prize) && !finalPrizesList.Contains(prize))
            {
                finalPrizesList.Add(prize);
            }
        }
        SpecialItemsWon = finalPrizesList.ToArray();

        List<string> finalEndingsList = EndingsSeen.ToList();
        // A null endingShown, as when no ending qualified, leaves EndingsSeen unchanged.
        if (!string.IsNullOrEmpty(endingShown) && !finalEndingsList.Contains(endingShown))
        {
            finalEndingsList.Add(endingShown);
        }
        EndingsSeen = finalEndingsList.ToArray();
    }
}
