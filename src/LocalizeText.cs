/*
 * Fills the attached Text with the string found under stringId, refreshing on start, on enable and
 * when OnLanguageChanged runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizeText : MonoBehaviour {
	public string stringId;
	
	private void Start() {
		Refresh();
	}
	
	private void OnEnable() {
		Refresh();
	}
	
	private void OnLanguageChanged() {
		Refresh();
	}

	private void Refresh() {
		// Any missing piece leaves the current text unchanged.
		if(Global.desc == null) {return;}
		
		Text uiText = GetComponent<Text>();
		if(uiText == null) {return;}
		
		Strings item = Global.desc.getStrings(stringId);
		if(item == null) {return;}
		
		uiText.text = item.text;
	}
}
