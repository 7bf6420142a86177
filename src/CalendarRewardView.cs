/*
 * Fills a reward row: the name text and the integer reward as its decimal string.
 */
using UnityEngine;
using UnityEngine.UI;

public class CalendarRewardView : MonoBehaviour
{
    #region SERIALIZABLE_VARIABLES

    [SerializeField] Text txtName, txtReward;

    #endregion SERIALIZABLE_VARIABLES

    #region CUSTOM_FUNCTIONS

    public void Init(string name, int reward)
    {
        txtName.text = name;
        txtReward.text = reward.ToString();
    }

    #endregion CUSTOM_FUNCTIONS
}
