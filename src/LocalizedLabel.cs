/*
 * Fills the Text component on the same GameObject with localized text when the object is enabled,
 * and again when OnLoadGameData fires while the object is active. A label either uses
 * localizedKey, upper-cased while shouldCapitalize is on, or, when its starting text begins with
 * !!, a template whose $$-delimited parts are keys.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedLabel : MonoBehaviour
{

    [SerializeField]
    string localizedKey;

    Text textComponent;

    bool stringParseTranslation;
    string stringParseText;

    [SerializeField]
    bool shouldCapitalize = true;

    void Awake()
    {
        ActionEvents.OnLoadGameData += HandleOnLoadGameData;
        textComponent = gameObject.GetComponent<Text>();

        if (textComponent != null && textComponent.text.StartsWith("!!"))
        {
            stringParseTranslation = true;
            // The template is captured once from the starting text, before that text is
            // overwritten, so later refreshes still work from the original.
            stringParseText = textComponent.text.Substring(2);
        }
    }

    /// <summary>
    /// Takes the text in the current language; GetValueForKey loads the dictionary when needed.
    /// </summary>
    void OnEnable() {
        SetTextFromKey();
    }

    void OnDestroy() {
        ActionEvents.OnLoadGameData -= HandleOnLoadGameData;
    }

    void SetTextFromKey()
    {

        if (stringParseTranslation)
        {
            string wholeText = string.Empty;
            // Splitting on $$ makes even-indexed parts literal and odd-indexed parts keys.
            // Example: !!Hi $$name$$! becomes the parts "Hi ", "name" and "!", and renders as Hi,
            // then the value for name, then !.
            string[] parts = stringParseText.Split(new string[] { "$$" }, System.StringSplitOptions.None);
            for (int i = 0; i < parts.Length; i++)
            {
                if ((i & 1) == 0)
                {
                    wholeText += parts[i];
                }
                else
                {
                    // Template keys are not upper-cased; shouldCapitalize applies only to the
                    // localizedKey path.
                    wholeText += LocalizationManager.SharedInstance.GetValueForKey(parts[i]);
                }
            }

            // Awake may have found no Text component, so it is looked up again before use.
            if (textComponent == null) { textComponent = gameObject.GetComponent<Text>(); }
            textComponent.text = wholeText;
            return;
        }

        if (localizedKey.Length > 0)
        {
            string textTranslated = LocalizationManager.SharedInstance.GetValueForKey(localizedKey);

            if (shouldCapitalize) { textTranslated = textTranslated.ToUpper(); }
            if (textComponent == null) { textComponent = gameObject.GetComponent<Text>(); }
            textComponent.text = textTranslated;
        }
        else
        {
            // An empty key leaves the text unchanged and logs the object's full hierarchy path so
            // the label can be found.
            Debug.LogWarning("Localization key for gameobject: " + gameObject.name + " is missing (" + LocalizedLabel.GetGameObjectPath(gameObject) + ")");
        }
    }

    /// <summary>
    /// Walks up through the parents to the root, prefixing each name; for example, a Label under
    /// Panel under Canvas gives /Canvas/Panel/Label.
    /// </summary>
    public static string GetGameObjectPath(GameObject obj)
    {
        string path = "/" + obj.name;
        while (obj.transform.parent != null)
        {
            obj = obj.transform.parent.gameObject;
            path = "/" + obj.name + path;
        }
        return path;
    }
        
    void HandleOnLoadGameData() {
        // The object check skips a destroyed object, and activeSelf ignores the parents, so a
        // label whose parent is inactive still updates.
        if (gameObject && gameObject.activeSelf) {
            SetTextFromKey();
        }
    }

}
