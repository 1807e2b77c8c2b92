/*
 * Binds a Slider and an optional label to a numeric SaveData field of type T, which is named in
 * the inspector and found by reflection in Start. Every frame the slider is set from the field
 * without raising its change event, and the label is formatted according to TextStyle. Value reads
 * the field as a float and converts written values back to T. When the field is missing, Value
 * reads 0 and writes nothing.
 */
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SaveDataSliderBinding<T> : MonoBehaviour where T : struct
{

   public enum TextDisplayStyle
   {
      None,
      Integer,
      MultiplicationFactor,
      Percentage
   }

   public TextMeshProUGUI ValueTextDisplay;
   public Slider Slider;

   public TextDisplayStyle TextStyle;
   public string SaveDataFieldName;

   private FieldInfo valueFieldInfo;

   // Start is called before the first frame update
   void Start()
   {
      try
      {
         System.Type objType = typeof(SaveData);
         valueFieldInfo = objType.GetField(SaveDataFieldName);
      }
      catch { }

      if (valueFieldInfo == null || valueFieldInfo.FieldType != typeof(T))
      {
         Debug.Log(string.Format("Value {0} cannot be bound by SaveDataSliderBinding", SaveDataFieldName));
      }
   }

   // Update is called once per frame
   void Update()
   {
      Slider.SetValueWithoutNotify(Value);

      if (TextStyle == TextDisplayStyle.Integer)
      {
         // The int cast truncates, so 3.7 shows as 3.
         ValueTextDisplay.text = string.Format("{0:0}", (int)Value);
      }
      else if (TextStyle == TextDisplayStyle.MultiplicationFactor)
      {
         // 2 shows as "2.0x".
         ValueTextDisplay.text = string.Format("{0:0.0}x", Value);
      }
      else if (TextStyle == TextDisplayStyle.Percentage)
      {
         // The field holds a fraction, so 0.75 shows as 75%.
         ValueTextDisplay.text = string.Format("{0:0}%", Value * 100f);
      }
   }

   public float Value
   {
      get
      {
         if (valueFieldInfo != null)
         {
            return (float)System.Convert.ChangeType(
               valueFieldInfo.GetValue(GameManager.Global.SaveData), typeof(float));
         }
         return 0f;
      }
      set
      {
         // For an int field, Convert.ChangeType rounds to the nearest whole number with halves
         // going to even, so 2.5 stores 2 and 3.5 stores 4.
         valueFieldInfo?.SetValue(GameManager.Global.SaveData,
            System.Convert.ChangeType(value, typeof(T)));
      }
   }
}
