/*
 * Recolors one UI component from the theme in the loaded game data. Awake subscribes to the
 * game-data event and can log the object's hierarchy path. The handler calls UpdateColors, which
 * unsubscribes, fetches the theme and picks one color string by cssClass. UpdateComponentColor
 * then parses that string, optionally overrides its alpha, and writes it to the Image, Text,
 * RawImage or SpriteRenderer chosen by componentType. UpdateColors is public, so callers can
 * reapply the theme later.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Api;
public class CustomizeUI : MonoBehaviour
{
	#region SERIALIZABLE_VARIABLES

	/// <summary>
	/// Chooses which theme field supplies the color. A value with no case in UpdateColors leaves
	/// the color unchanged.
	/// </summary>
	[SerializeField] UICssClass cssClass;
	/// <summary>
	/// Chooses which component receives the color. That component must be on this same GameObject.
	/// </summary>
	[SerializeField] ComponentType componentType;

	/// <summary>
	/// When hasAlpha is true, alpha replaces the parsed alpha. For example, alpha 0.5 makes any
	/// theme color half transparent, on the usual 0 to 1 range.
	/// </summary>
	[SerializeField] bool hasAlpha;
	[SerializeField] float alpha;

	#endregion SERIALIZABLE_VARIABLES

	#region PRIVATE_VARIABLES

	/// <summary>
	/// Null until UpdateColors runs, and stays null if game data has no theme.
	/// </summary>
	private ConfigBig.Theme theme;

    /// <summary>
    /// Set it to print the path of this object on Awake
    /// </summary>
    public bool islog;

	#endregion PRIVATE_VARIABLES

	#region CUSTOM_FUNCTIONS

    void Awake()
	{
        if (islog)
        {
            // Prints the path built by GetGameObjectPath, such as "/Canvas/Panel/Button".
            Debug.Log("Object Name" + this.GetGameObjectPath(this.gameObject));
        }

		ActionEvents.OnLoadGameData += OnLoadGameData;
	}

	void OnDestroy()
	{
		// Removing a handler that UpdateColors already removed does nothing, so this is correct
		// either way.
		ActionEvents.OnLoadGameData -= OnLoadGameData;
	}

	void OnLoadGameData()
	{
		UpdateColors();
	}

	public ConfigBig.Theme GetTheme()
	{
		return theme;
	}

	/// <summary>
	/// Unsubscribes first, so the theme is applied once per subscription, and later data loads
	/// recolor nothing unless this is called again. A null theme logs an error after unsubscribing,
	/// so no retry follows.
	/// </summary>
	public void UpdateColors()
	{
        ActionEvents.OnLoadGameData -= OnLoadGameData;

        theme = GameManager.Instance.getGameData().GetTheme();

        if (theme == null)
        {
            Debug.LogError("payload.game.ui.theme is null in BigConfig JSON!!!");
            return;
        }

        // Each case passes the theme field with the same name. For example,
        // popup_dialog_text_color reads theme.popup_dialog_text_color.
        switch (cssClass)
        {
            case UICssClass.right_menu_text_color: { UpdateComponentColor(theme.right_menu_text_color); break; }
            case UICssClass.right_menu_background_color: { UpdateComponentColor(theme.right_menu_background_color); break; }
            case UICssClass.right_menu_icon_color: { UpdateComponentColor(theme.right_menu_icon_color); break; }

            case UICssClass.left_menu_text_color: { UpdateComponentColor(theme.left_menu_text_color); break; }

            case UICssClass.chapter_list_button_background_color: { UpdateComponentColor(theme.chapter_list_button_background_color); break; }
            case UICssClass.chapter_list_button_text_color: { UpdateComponentColor(theme.chapter_list_button_text_color); break; }

            case UICssClass.chapter_title_screen_no_text_color: { UpdateComponentColor(theme.chapter_title_screen_no_text_color); break; }
            case UICssClass.chapter_title_screen_description_text_color: { UpdateComponentColor(theme.chapter_title_screen_description_text_color); break; }

            case UICssClass.gameplay_answers_choice_background_color: { UpdateComponentColor(theme.gameplay_answers_choice_background_color); break; }
            case UICssClass.gameplay_answers_choice_text_color: { UpdateComponentColor(theme.gameplay_answers_choice_text_color); break; }

            case UICssClass.popup_dialog_background_color: { UpdateComponentColor(theme.popup_dialog_background_color); break; }
            case UICssClass.popup_dialog_text_color: { UpdateComponentColor(theme.popup_dialog_text_color); break; }
            case UICssClass.popup_dialog_button_background_color: { UpdateComponentColor(theme.popup_dialog_button_background_color); break; }
            case UICssClass.popup_dialog_button_text_color: { UpdateComponentColor(theme.popup_dialog_button_text_color); break; }

            case UICssClass.bank_button_text_color: { UpdateComponentColor(theme.bank_button_text_color); break; }
            case UICssClass.bank_button_background: { UpdateComponentColor(theme.bank_button_background); break; }

            case UICssClass.bank_ribbon_background_color: { UpdateComponentColor(theme.bank_ribbon_background_color); break; }
            case UICssClass.bank_ribbon_text_color: { UpdateComponentColor(theme.bank_ribbon_text_color); break; }

            case UICssClass.bank_top_image_pa_text_color: { UpdateComponentColor(theme.bank_top_image_pa_text_color); break; }

            case UICssClass.bank_bottom_pa_background: { UpdateComponentColor(theme.bank_bottom_pa_background); break; }
            case UICssClass.bank_bottom_pa_text_color: { UpdateComponentColor(theme.bank_bottom_pa_text_color); break; }

            case UICssClass.free_pa_button_text_color: { UpdateComponentColor(theme.free_pa_button_text_color); break; }
            case UICssClass.free_pa_button_background_color: { UpdateComponentColor(theme.free_pa_button_background_color); break; }
            case UICssClass.free_pa_background_color: { UpdateComponentColor(theme.free_pa_background_color); break; }

            #region LABEL
            case UICssClass.gameplay_label_male_background_color: { UpdateComponentColor(theme.gameplay_label_male_background_color); break; }
            case UICssClass.gameplay_label_female_background_color: { UpdateComponentColor(theme.gameplay_label_female_background_color); break; }
            #endregion LABEL

            case UICssClass.left_menu_energy_daily_background_color: { UpdateComponentColor(theme.left_menu_energy_daily_background_color); break; }
            case UICssClass.left_menu_energy_daily_text_color: { UpdateComponentColor(theme.left_menu_energy_daily_text_color); break; }

            case UICssClass.left_menu_energy_premium_background_color: { UpdateComponentColor(theme.left_menu_energy_premium_background_color); break; }
            case UICssClass.left_menu_energy_premium_text_color: { UpdateComponentColor(theme.left_menu_energy_premium_text_color); break; }

            case UICssClass.gameplay_icon_color: { UpdateComponentColor(theme.gameplay_icon_color); break; }

            #region NEW_HOME_SCREEN

            case UICssClass.homepage_button_play_text_color: { UpdateComponentColor(theme.homepage_button_play_text_color); break; }
            case UICssClass.homepage_button_play_background_color: { UpdateComponentColor(theme.homepage_button_play_background_color); break; }

            case UICssClass.homepage_button_connect_text_color: { UpdateComponentColor(theme.homepage_button_connect_text_color); break; }
            case UICssClass.homepage_button_connect_background_color: { UpdateComponentColor(theme.homepage_button_connect_background_color); break; }

            case UICssClass.left_menu_bank_text_color: { UpdateComponentColor(theme.left_menu_bank_text_color); break; }

            #endregion NEW_HOME_SCREEN



            #region NEW_CHAPTER_SCREEN

            case UICssClass.dress_ribbon_background_color: { UpdateComponentColor(theme.dress_ribbon_background_color); break; }
            case UICssClass.dress_ribbon_text_color: { UpdateComponentColor(theme.dress_ribbon_text_color); break; }

            #endregion NEW_CHAPTER_SCREEN
        }
	}
    /// <summary>
    /// Walks up the parents, prepending "/" and each name. Button under Panel under Canvas gives
    /// "/Canvas/Panel/Button".
    /// </summary>
    string GetGameObjectPath(GameObject obj)
    {
        string path = "/" + obj.name;
        while (obj.transform.parent != null)
        {
            obj = obj.transform.parent.gameObject;
            path = "/" + obj.name + path;
        }
        return path;
    }
	void UpdateComponentColor(string colorStr)
	{
		// A null or empty theme value leaves the component's current color as it is.
		if (string.IsNullOrEmpty(colorStr))
			return;
		

		Color newColor = Utils.Color(colorStr);
		
		if (hasAlpha)
		{
			newColor.a = alpha;
		}

		// The color is written to the component chosen by componentType. A type with no case
		// writes nothing.
		switch (componentType)	
		{
			case ComponentType.Image:
				{
					GetComponent<Image>().color = newColor;
					break;
				}

			case ComponentType.Text:
				{
					GetComponent<Text>().color = newColor;
					break;
				}
			case ComponentType.RawImage:
				{
					GetComponent<RawImage>().color = newColor;
					break;
				}
			case ComponentType.SpriteRenderer:
				{
					GetComponent<SpriteRenderer> ().color = newColor;
					break;
				}
		}
	}

	#endregion CUSTOM_FUNCTIONS
}
