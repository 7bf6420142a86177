/*
 * Shows an FAQ entry's name, and on click opens the support sub screen with its name and
 * description, page index 0 when show_button is set (else 1), and ContactSend only for id 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayFAQQuestion : MonoBehaviour
{
	GetContactFAQ.Item item;
	public Text txtDescription;

	int index;

	string method;

	public void DisplayFAQData(GetContactFAQ.Item item)
	{
		this.item = item;

		txtDescription.text = this.item.name;

		if (item.show_button)
			index = 0;
		else
			index = 1;

		if (item.id == 1)
			method = "ContactSend";
		else
			method = "ReportSend";

		txtDescription.GetComponent<CustomizeUI>().UpdateColors();
	}

	public void SupportSubScreenClickEvent()
	{
		SupportSubScreen.instance.EnableSubScreen(index, item.name, item.description, method);
		SupportSubScreen.instance.OpenSubSupportScreen();
	}
}
