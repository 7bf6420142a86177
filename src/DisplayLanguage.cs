using UnityEngine;
using UnityEngine.UI;

public class DisplayLanguage : MonoBehaviour 
{
	public Text txtLangName;
	public Toggle tgl;
	public Image imgFlag;

	public void DisplayLanguageData(string localeCode, ToggleGroup tglGroup)
	{
		txtLangName.text = Utils.GetLanguageName(localeCode);

		tgl.group = tglGroup;

		// Only the current language starts on; the toggle group keeps one selected.
		if (localeCode == Utils.GetLocaleCode())
		{
			tgl.isOn = true;
		}

		else
		{
			tgl.isOn = false;
		}

		// The toggle's object name holds the language code, so the chosen language can be read
		// from it.
		tgl.name = localeCode;

		// The flag sprite is read from Resources/Flags by the code itself.
		imgFlag.sprite = Resources.Load<Sprite>("Flags/" + localeCode);
	}
}
