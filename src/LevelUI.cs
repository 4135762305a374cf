/*
 * Shows one level button in one of three looks. ActivatedLvl gives a large active button with all
 * stars off. OpenedLvl gives a normal button with the first starsCount stars lit. DiactivatedLvl
 * gives an off, non-interactable button. Each call sets the sprite, size, colour, text colour,
 * interactability and every star, so it fully replaces the previous look. LevelUIController picks
 * the look for each level.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LevelUI : MonoBehaviour {

    public int levelNumber;

    [SerializeField] private Image[] stars;
    [SerializeField] private Text levelNum;
    [SerializeField] private Image lvlBtn;
    [SerializeField] private Button lvlBtnButton;
    [Space(5)]
    [SerializeField] private Sprite btnSpriteNormal;
    [SerializeField] private Sprite btnSpriteOff;
    [SerializeField] private Sprite btnSpriteActive;
    [SerializeField] private Sprite starSpriteNormal;
    [SerializeField] private Sprite starSpriteOff;
    [SerializeField] private Sprite starSpriteActive;

    [Space(5)]
    [SerializeField] private Color btnColorNormal;
    [SerializeField] private Color btnColorOff;
    [SerializeField] private Color btnColorActive;

    /// <summary>
    /// The active look is larger than both the normal and the off looks.
    /// </summary>
    private Vector2 btnActiveSize = new Vector2(254, 286);
    private Vector2 btnNormalSize = new Vector2(196, 228);

    // Use this for initialization
    void Start () {
		
	}

    public void SetLvlNum(int levelNumber) {
        // Concatenating with an empty string turns the number into text.
        levelNum.text = string.Empty + levelNumber;
        this.levelNumber = levelNumber;
    }

    public void ActivatedLvl() {
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].sprite = starSpriteOff;
        }
        this.lvlBtnButton.interactable = true;
        lvlBtn.sprite = btnSpriteActive;
        this.lvlBtn.rectTransform.sizeDelta = btnActiveSize;
        this.lvlBtn.color = btnColorActive;
        this.levelNum.color = Color.black;
    }

    /// <summary>
    /// This is the only look that disables the button, and its stars all use the off sprite.
    /// </summary>
    public void DiactivatedLvl() {
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].sprite = starSpriteOff;
        }
        this.lvlBtnButton.interactable = false;
        lvlBtn.sprite = btnSpriteOff;
        this.lvlBtn.rectTransform.sizeDelta = btnNormalSize;
        this.lvlBtn.color = btnColorOff;
        this.levelNum.color = Color.white;
    }

    public void OpenedLvl(int starsCount) {
        for (int i = 0; i < stars.Length; i++)
        {
            // With three stars and starsCount 2, the first two are active and the third is normal.
            // A count of 0 or less leaves all three normal.
            if (i < starsCount) {
                stars[i].sprite = starSpriteActive;
            } else {
                stars[i].sprite = starSpriteNormal;
            }
        }
        this.lvlBtnButton.interactable = true;
        lvlBtn.sprite = btnSpriteNormal;
        this.lvlBtn.rectTransform.sizeDelta = btnNormalSize;
        this.lvlBtn.color = btnColorNormal;
        this.levelNum.color = Color.white;
    }

}
