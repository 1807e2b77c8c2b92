/*
 * Non-generic float version of the slider binding, so it can be added as a component.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SaveDataSliderFloatBinding : SaveDataSliderBinding<float>
{
}
