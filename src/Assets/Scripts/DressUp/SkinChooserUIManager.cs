/*
 * Sizes the skin grid once at Start and toggles the dummy and panel animations on request. Start
 * fits the grid cells of the scroll view to the start screen's rect. Slide flips the dummy
 * animator's "isSize" flag. When that flag turns on, Slide finds the object tagged "Panel" and
 * plays its legacy Animation. SetAnimBack uses animPanel, which only FindAnimator assigns, so
 * FindAnimator must run first.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Object=System.Object;

   namespace Assets.Scripts.DressUp
{
public class SkinChooserUIManager : MonoBehaviour {

     [SerializeField]
     private Animator animDummy;
     [SerializeField]
     private GameObject _startScreen;
     [SerializeField]
     private GameObject startScrollView;

     private Animator animPanel;
    
     private GameObject panel;
     bool isClickPanel;
     bool  isClickDummy;

     bool isMove;

     Animation panelAnimation;

     [SerializeField]
     private Animation animatDummy;

     public GameObject startScreen {
       get {
         return _startScreen;
       }
       set {
         _startScreen = value;
       }
     }

     private void Start () {
       RecalcSkinColorItemsSizes();
     }

     private void RecalcSkinColorItemsSizes () {
       float wndWidth = _startScreen.GetComponent<RectTransform>().rect.width;
       float wndHeight = _startScreen.GetComponent<RectTransform>().rect.height;
       // Only 91.6% of the screen height is shared among the rows.
       wndHeight *= 0.916f;
       // Five rows share 99% of that height, and each cell is 90:120 wide to tall. For a height of
       // 1000: 916, then y is about 181.4 and x is about 136.0.
       Vector2 cellSize = new Vector2 (wndHeight * 0.99f / 5f * 90f / 120f, wndHeight * 0.99f / 5f);
       // controlling horizontal overflow: four columns and the three gaps between them
       if (cellSize.x * 7f > wndWidth) {
         // y must shrink before x, because the factor reads cellSize.x. For width 800: 136.0*7/800
         // is about 1.19, so y is about 152.4 and x is about 114.3.
         cellSize.y /= cellSize.x * 7f / wndWidth;
         cellSize.x /= cellSize.x * 7f / wndWidth;
       }
       // The horizontal gap equals one cell width, which matches the factor of 7. The vertical gap
       // is 1% of the used height.
       Vector2 spacing = new Vector2 (cellSize.x, 0.01f * wndHeight);
       startScrollView.GetComponent<GridLayoutGroup>().cellSize = cellSize;
       startScrollView.GetComponent<GridLayoutGroup>().spacing = spacing;
     }
     private void Update () {
     }

    public void Slide()
    {
        isClickDummy = animDummy.GetBool("isSize");
       
        // The flag is inverted from the value read just before.
        animDummy.SetBool("isSize", !isClickDummy);
       
        // The panel plays only when the flag was false before and is now true.
        if (! isClickDummy)
        {
            FindAnimation();
            panelAnimation.Play();
        }
        
    }


    void FindAnimator()
    {
        panel = GameObject.FindGameObjectWithTag("Panel");
        animPanel = panel.GetComponent<Animator>();
    }

    void FindAnimation()
    {
        // This needs an active object tagged "Panel" in the scene.
        panel = GameObject.FindGameObjectWithTag("Panel");
        panelAnimation = panel.GetComponent<Animation>();

    }

    void SetAnimBack()
    {
        animPanel.Play("Panel Down Animation");
    }

}
}
