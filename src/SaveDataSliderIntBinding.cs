/*
 * Non-generic int version; slider values are rounded when written to the field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SaveDataSliderIntBinding : SaveDataSliderBinding<int>
{
}
