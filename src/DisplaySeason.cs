/*
 * Builds one season row: it spawns a chapter tile for each chapter and fills it, and records
 * whether ChapterScreen's current chapter is among them. If it is, the horizontal strip scrolls
 * toward that tile. SetScroll then scrolls the outer vertical list to this row. Tiles are only
 * added, never replaced, so ClearCurrentData must run before the row is filled again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DisplaySeason : MonoBehaviour 
{
	//Member Variables
	public List<ChaptersGroupResponse.Chapter> chapters;
	List<GameObject> chaptersList = new List<GameObject>();	// chapter tiles spawned for this season

	// objects to display on the Ui
	public Text txtGroupName;
	public Transform chapterObjectParent; 

	GameObject nativeAdGO;
	public bool hasCurrentChapter = false;

	public void DisplaySeasonData(string groupName, List<ChaptersGroupResponse.Chapter> chapters)
	{
		this.chapters = chapters;

		txtGroupName.text =  groupName;

		// chapterCount stays zero unless the current chapter is in this season, and is then the
		// chapter count.
		int currentChapterIndex = -1; int chapterCount = 0;
		hasCurrentChapter = false;
		for (int i=0; i<chapters.Count; i++)
		{
			GameObject chapterObject = Spawner.Spawn ("Chapter");
			DisplayChapter chapterTile = chapterObject.GetComponent<DisplayChapter> ();
			chapterTile.DisplayChapterData(i + 1, Resources.Load<Sprite>("Default/chapter-background"), this.chapters[i]);

			// After parenting, scale and position are reset, and the sibling index keeps tiles in
			// list order.
			chapterObject.transform.SetParent (chapterObjectParent);
			chapterObject.transform.localScale = new Vector3 (1f,1f,1f);
			chapterObject.transform.localPosition = Vector3.zero;
			chapterObject.transform.SetSiblingIndex (i);

			chaptersList.Add (chapterObject);

			// Every chapter is compared, so if the id matched twice, the last match would set the
			// scroll.
			if (ChapterScreen.instance.currentChapterData.id == chapters [i].id) 
			{
				currentChapterIndex = i;
				chapterCount = chapters.Count;
				hasCurrentChapter = true;
			}
		}

		if (nativeAdGO != null)
		{
			Destroy (nativeAdGO);
			nativeAdGO = null;
		}

		if (hasCurrentChapter)
		{
			// Index over count: the third of five chapters gives 2/5 = 0.4. The first gives 0, and
			// the last gives 0.8, never 1.
			float pos = (float)currentChapterIndex / (float)chapterCount;
			ScrollRectEx parentScroll = chapterObjectParent.parent.GetComponent<ScrollRectEx>();
			pos = Mathf.Clamp01(pos);
			parentScroll.horizontalNormalizedPosition = pos;
		}
	}

	public void SetScroll()
	{
		if (hasCurrentChapter)
		{
			ScrollRectEx parentScroll = transform.parent.parent.parent.GetComponent<ScrollRectEx>();
			// Sibling index 3 gives 3/4.5 = 0.667; vertical position 1 is the top, so the list
			// moves to 0.333.
			float pos = transform.GetSiblingIndex() / 4.5f;

			parentScroll.verticalNormalizedPosition = 1f - pos;
		}
	}

	public void ClearCurrentData()
	{
		for (int i=0; i<chaptersList.Count; ++i)
		{
			// Each spawned tile goes back through Spawner before the list is emptied.
			Spawner.Destroy(chaptersList[i]);
		}
		chaptersList.Clear();
	}
}
