/*
 * Shows the localized UnlockClans text, formatted with the number 3, at start and on each
 * RefreshUI call.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using I2.Loc;

public class LockedClanLabel : MonoBehaviour {
    public TextMeshProUGUI label;
	// Use this for initialization
	void Start () {
        RefreshUI();
	}

    public void RefreshUI() {
        label.text = string.Format(ScriptLocalization.Get("UnlockClans"), 3);
    }
}
