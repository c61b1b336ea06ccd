/*
 * Defines one row of a ListSelectionUI list. Initialize stores the item key and the owning list,
 * shows the display text and tints the background by the key's prefix. A button press hands the
 * stored key back to the owner's OnSelection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Dalvodor.Siege.Game {
	public class ListSelectionEntryUI : MonoBehaviour {
		public TextMeshProUGUI selectionText;
		public Image background;

        public Color genericColor;
        public Color continentColor;
        public Color countryColor;

		private ListSelectionUI selectionUI;
		private object selectionValue;

		public void Initialize(KeyValuePair<object, string> selectionItem, ListSelectionUI selectionUI) {
			this.selectionUI = selectionUI;
			this.selectionValue = selectionItem.Key;
			selectionText.text = selectionItem.Value;

            // Keys are cast to string here. A key with none of the three prefixes keeps the
            // prefab's background color. "_" is tested first.
            string selectValueString = (string)selectionItem.Key;
            if (selectValueString.StartsWith("_"))
            {
                this.background.color = genericColor;
            }
            else if (selectValueString.StartsWith("Continent_"))
            {
                this.background.color = continentColor;
            }
            else if (selectValueString.StartsWith("Country_"))
            {
                this.background.color = countryColor;
            }
		}

		public void OnButtonPress() {
			selectionUI.OnSelection(selectionValue);
		}
	}
}
