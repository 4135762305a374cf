/*
 * Works out each level button's look from DataManager.allLvls, where an entry of 0 or more is
 * stars earned and a negative entry means no record. The list is padded with -1 up to the number
 * of buttons, adjusted in place and assigned back.
 */
using System.Collections.Generic;
using UnityEngine;
using EasyButtons;

public class LevelUIController : MonoBehaviour {
    private DataManager dm;

    [SerializeField] private LevelUI[] lvls;

    // Use this for initialization
    void Start () {
        UpdateLvls();
    }

    public void UpdateLvls() {
       dm = DataManager.instance;
        List<int> levelStars = dm.allLvls;
        for (int i = 0; i < lvls.Length; i++)
        {
            lvls[i].SetLvlNum(i+1);
            // Padding keeps index i valid. It also changes dm's list directly, since levelStars is
            // that list.
            if (i >= levelStars.Count) levelStars.Add(-1);
            if (i == 0 && levelStars[i] < 0) {
                lvls[i].ActivatedLvl();
            } else if (levelStars[i] < 0 && levelStars[i - 1] >= 0) {
                if (i < levelStars.Count - 1) {
                    if (levelStars[i + 1] >= 0) {
                        levelStars[i] = 0;
                        lvls[i].OpenedLvl(levelStars[i]);
                    } else {
                        lvls[i].ActivatedLvl();
                    }
                } else {
                    lvls[i].ActivatedLvl();
                }
            } else if (levelStars[i] >= 0) {
                lvls[i].OpenedLvl(levelStars[i]);

            } else if (levelStars[i] < 0) {
                lvls[i].DiactivatedLvl();
            }
        }
        dm.allLvls = levelStars;
    }
}
