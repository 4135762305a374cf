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
        List<int> arr = dm.allLvls;
        for (int i = 0; i < lvls.Length; i++)
        {
            lvls[i].SetLvlNum(i+1);
            if (i >= arr.Count) arr.Add(-1);
            if (i == 0 && arr[i] < 0) {
                lvls[i].ActivatedLvl();
            } else if (arr[i] < 0 && arr[i - 1] >= 0) {
                if (i < arr.Count - 1) {
                    if (arr[i + 1] >= 0) {
                        arr[i] = 0;
                        lvls[i].OpenedLvl(arr[i]);
                    } else {
                        lvls[i].ActivatedLvl();
                    }
                } else {
                    lvls[i].ActivatedLvl();
                }
            } else if (arr[i] >= 0) {
                lvls[i].OpenedLvl(arr[i]);

            } else if (arr[i] < 0) {
                lvls[i].DiactivatedLvl();
            }
        }
        dm.allLvls = arr;
    }
}
