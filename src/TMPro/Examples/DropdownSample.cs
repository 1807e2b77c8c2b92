/*
 * Button handler that writes both dropdowns' selected indexes to the label. It shows an error
 * instead when the placeholder dropdown's value is below zero.
 */
using UnityEngine;
using TMPro;

namespace TMPro.Examples
{
    public class DropdownSample : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI text;

        [SerializeField]
        private TMP_Dropdown dropdownWithoutPlaceholder;

        [SerializeField]
        private TMP_Dropdown dropdownWithPlaceholder;

        public void OnButtonClick() {
            text.text = dropdownWithPlaceholder.value > -1 ? "Selected values:\n" + dropdownWithoutPlaceholder.value + " - " + dropdownWithPlaceholder.value : "Error: Please make a selection";
        }
    }
}
