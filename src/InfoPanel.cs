/*
 * A developer panel that appends error and exception text to a UI text field and to the Unity log.
 * It acts only when Config.IS_DEV_MODE is true; in other builds both methods return at once and
 * the panel, hidden in Awake, stays hidden.
 */
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using Proyecto26;
using System;
using UnityEngine;
using UnityEngine.UI;
using static poco.BaseRootObject;

#pragma warning disable CS0618, CS0109, CS0008, CS0105, CS0169, CS0414

public class InfoPanel : MonoBehaviour
{
    public static InfoPanel instance;

    public Text text;



    void Awake()
	{
        instance = this;
        EnableDisableObject(false);
    }

	public void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);
    }

    public void ShowErrorMessage(string message)
    {
        if (!Config.IS_DEV_MODE) {
            return;
        }
        EnableDisableObject(true);
        // Messages build up; nothing here ever clears the text.
        text.text += message + "\n";
        Debug.Log(message);
    }

    public void ShowExceptionMessage(Exception e)
    {
        if (!Config.IS_DEV_MODE) {
            return;
        }
        EnableDisableObject(true);
        // A null exception adds a placeholder line instead of reading its members.
        if (e == null) {
            text.text += " NULL \n";
            Debug.Log(e);
        }
        else {
            text.text += e.Message + " (" + e.Source + ")\n";
            text.text += e.StackTrace + "\n";
            Debug.Log(e);
        }
        Debug.Log(e);
    }
}
