/*
 * Swaps sprites on a layered avatar in response to UI button clicks. Start hides the body image
 * until a skin is picked, which shows it and hides the start screen. Each dressing click chooses a
 * clothing layer from the clicked object's name, then keeps only that latest button
 * non-interactable and restores the one before it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Assets.Scripts.DressUp
{
    public class DressManager : MonoBehaviour
    {
        [SerializeField]
        private Image dummy, modelHair, modelTop, modelDown;
        [SerializeField]
        private Sprite[] dummySkin;
        [SerializeField]
        private Sprite[] spriteHair;
        [SerializeField]
        private Sprite[] spriteShorts;
        [SerializeField]
        private Sprite[] spriteShirts;
        [SerializeField]
        private Sprite[] spriteJacket;
        [SerializeField]
        private SkinChooserUIManager _UIManager;

        /// <summary>
        /// After DressUp returns, this holds only the last button clicked, shared across all
        /// clothing categories.
        /// </summary>
        List<Button> buttonList = new List<Button>();
        
        public void OnAvatarColorClicked(int skinIndex)
        {
            dummy.gameObject.SetActive(true);
            // skinIndex must be a valid index into dummySkin.
            dummy.sprite = dummySkin[skinIndex];
            _UIManager.startScreen.gameObject.SetActive(false);
        }

        public void Start()
        {
            dummy.gameObject.SetActive(false);
        }

        public void DressUp(int spriteIndex)
        {
            SetSprite(spriteIndex);
            // The button comes from the event system's current selection, so DressUp relies on a
            // UI object being selected when it runs.
            Button myButton = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
            myButton.interactable = false;
            buttonList.Add(myButton);
            // Clicking A then B gives [A, B], so A is re-enabled and removed, leaving [B].
            if (buttonList.Count == 2)
            {
                buttonList[0].interactable = true;
                buttonList.RemoveAt(0);
            }
        }

        /// <summary>
        /// Shirts and jackets both write modelTop, so each replaces the other, and a name matching
        /// no prefix changes no sprite.
        /// </summary>
        void SetSprite(int spriteIndex)
        {
            string buttonName = EventSystem.current.currentSelectedGameObject.name;
            if (buttonName.StartsWith("Hair"))
            {
                modelHair.sprite = spriteHair[spriteIndex];
            }
            else if (buttonName.StartsWith("Shorts"))
            {
                modelDown.sprite = spriteShorts[spriteIndex];
            }
            else if (buttonName.StartsWith("Shirt"))
            {
                modelTop.sprite = spriteShirts[spriteIndex];
            }
            else if (buttonName.StartsWith("Jacket"))
            {
                // spriteIndex is ignored here; the integer overload of Random.Range excludes its
                // maximum, so any jacket index can be chosen.
                modelTop.sprite = spriteJacket[Random.Range(0, spriteJacket.Length)];
            }
        }
    }
}
