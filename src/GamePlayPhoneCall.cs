/*
 * Animates a phone-call panel sliding up into view and back down. CustomInit records the layout
 * position, scale and icon positions on its first call, then parks the panel 2000 units down at
 * half scale and deactivates it. ShowPhoneInAnim and HidePhoneOutAnim flip the hidden flag, so
 * each runs only from the opposite state.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

class GamePlayPhoneCall : MonoBehaviour
{

	public static GamePlayPhoneCall instance = null;
	public Image imgBackground;
	private bool wasBaseInit = false;
	public Image iconHangup;
	public Image iconAnswer;
	private Vector3 baseLoc;
	private Vector3 baseScale;
	private Vector3 baseIconHangupLoc;
	private Vector3 baseIconAnswerLoc;
	/// <summary>
	/// Hidden pose used by CustomInit and as the target of the out animation.
	/// </summary>
	private Vector3 hiddenScale = new Vector3(0.5f, 0.5f, 0.5f);
	private Vector3 hiddenLoc = new Vector3(0f, -2000f, 0f);
	private bool hidden = true;


	void Awake()
	{
		instance = this;
		EnableDisableObject(false);
	}

	public void CustomInit()
	{
		if (!wasBaseInit)
		{
			wasBaseInit = true;
			baseLoc = this.transform.localPosition;
			baseScale = this.transform.localScale;
			baseIconHangupLoc = iconHangup.transform.localPosition;
			baseIconAnswerLoc = iconAnswer.transform.localPosition;
		}


		this.transform.localPosition = new Vector3(hiddenLoc.x, hiddenLoc.y, hiddenLoc.z);
		this.transform.localScale = new Vector3(hiddenScale.x, hiddenScale.y, hiddenScale.z);
		imgBackground.sprite = Resources.Load<Sprite>("Default/chapter-background");

		hidden = true;

		EnableDisableObject(false);
	}

	public void EnableDisableObject(bool value)
	{
		this.gameObject.SetActive(value);
	}

	public void ShowPhoneInAnim()
	{
		if (hidden)
		{
			hidden = false;
			Sequence mySequence = DOTween.Sequence();
			// Timeline: the panel rises over 0–1 s, scales up at 0.7–1.2 s, the answer icon slides
			// to x 1000 at 1.2–1.7 s and the hangup icon to x 0 at 1.4–1.6 s.
			mySequence.Append(this.transform.DOLocalMoveY(baseLoc.y, 1f));
			mySequence.Insert(.7f, this.transform.DOScale(baseScale, .5f));
			mySequence.Insert(1.2f, iconAnswer.transform.DOLocalMoveX(1000, .5f));
			mySequence.Insert(1.4f, iconHangup.transform.DOLocalMoveX(0, .2f));
			this.gameObject.SetActive(true);
		}
	}

	public void HidePhoneOutAnim()
	{
		if (!hidden)
		{
			hidden = true;
			Sequence mySequence = DOTween.Sequence();
			mySequence.Append(this.transform.DOLocalMoveY(hiddenLoc.y, 1f));
			// Zero-duration tweens at 1 s reset both icons to their recorded x once the panel has
			// dropped, ready for the next show; the object itself stays active.
			mySequence.Insert(1f, iconAnswer.transform.DOLocalMoveX(baseIconAnswerLoc.x, 0));
			mySequence.Insert(1f, iconHangup.transform.DOLocalMoveX(baseIconHangupLoc.x, 0));
			mySequence.Insert(0, transform.DOScale(hiddenScale, 1f));

		}
	}
}
