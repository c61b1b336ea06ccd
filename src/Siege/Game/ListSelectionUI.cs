using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Dalvodor.Siege.Game {
	/// <summary>
	/// Shows a list of entries built from a key/label dictionary and reports the chosen key through
	/// a callback, then hides itself.
	/// </summary>
	public class ListSelectionUI : MonoBehaviour {
		public ListSelectionEntryUI selectionEntryPrefab;
		public RectTransform entryContainer;
		public TextMeshProUGUI headerLabel;

		private List<ListSelectionEntryUI> selectionEntries = new List<ListSelectionEntryUI>();
		private Action<object> callback;

		private bool loadListDelayed = false;
		Dictionary<object, string> list = new Dictionary<object, string>();

		/// <summary>
		/// Only records the request; entries are built on the next Update so the header renders
		/// alone for one frame and the layout doesn't visibly resize.
		/// </summary>
		public void Show(Dictionary<object, string> list, string headerLabelText, Action<object> callback) {
			headerLabel.text = headerLabelText;

			// want to render header but not any of the entries for a single update step, so that we don't see things resize after they get displayed
			entryContainer.gameObject.SetActive(false);
			gameObject.SetActive(true);

			this.loadListDelayed = true;
			this.callback = callback;
			// shortcutting some sanity checking in the name of expedience here
			this.list = list;
		}

		public void Update() {
			if (loadListDelayed) {
				loadListDelayed = false;

				foreach (var selectionItem in list) {
					ListSelectionEntryUI selectionEntryObject = Instantiate(selectionEntryPrefab, entryContainer);
					// Instantiated UI children can come in with a scale other than one under a
					// scaled canvas, so it is reset.
					selectionEntryObject.transform.localScale = Vector3.one;
					selectionEntries.Add(selectionEntryObject);
					selectionEntryObject.Initialize(selectionItem, this);
				}

				entryContainer.gameObject.SetActive(true);
				gameObject.SetActive(true);
			}
		}

		public void Hide() {
			foreach (var selectionEntry in selectionEntries) {
				Destroy(selectionEntry.gameObject);
			}
			// A new list rather than Clear, since Destroy only takes effect at frame end.
			selectionEntries = new List<ListSelectionEntryUI>();
			gameObject.SetActive(false);
		}

		/// <summary>
		/// The callback runs before Hide, so it still sees the entries; a null callback throws and
		/// the list stays open.
		/// </summary>
		public void OnSelection(object obj) {
			callback.Invoke(obj);
			Hide();
		}
	}
}
