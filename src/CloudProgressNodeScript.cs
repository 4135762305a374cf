/*
 * Compares and merges player progress with cloud key-value storage through
 * NPBinding.CloudServices. OpenNode shows one of three panels, and panel 2 lists level and
 * owned-skin counts for both the cloud and the device. MergeData ORs skin ownership, keeps the
 * higher level and writes both back. It then refreshes the start canvas, synchronises and advances
 * to the next panel. Skin data is held as one string: gun entries are separated by ';', and each
 * has up to five comma-separated 0/1 flags.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class CloudProgressNodeScript : MonoBehaviour {
	
	[SerializeField]
	StartCanvasController sc;
    [SerializeField]
    GameObject node1, node2, node3;

    [SerializeField]
    Text levelCurText, skinsCurText, levelCloudText, skinsCloudText;

    // cloud data storage keys
    const string kLvlKey = "UserGameLevel";
    const string kGunsKey = "UserGameGuns";

    int curIndex;

	void Start () {
	}

    public void OpenNode(int i)
    {
        curIndex = i;
        node1.SetActive(curIndex == 1 ? true : false);
        node2.SetActive(curIndex == 2 ? true : false);
        node3.SetActive(curIndex == 3 ? true : false);
        if (curIndex == 2)
        {
            // Both levels are displayed as one more than the stored value.
            int cloudLvl = (int)NPBinding.CloudServices.GetLong(kLvlKey) + 1;
            int cloudCount = CountGunsServer(NPBinding.CloudServices.GetString(kGunsKey));
            int curLvl = DataManager.instance.curLevel + 1;
            int curCount = CountGunsLocal();
            levelCloudText.text = cloudLvl.ToString();
            skinsCloudText.text = cloudCount.ToString();
            levelCurText.text = curLvl.ToString();
            skinsCurText.text = curCount.ToString();
        }
    }

    public void CloseAll()
    {
        node1.SetActive(false);
        node2.SetActive(false);
        node3.SetActive(false);
    }

    public void Next()
    {
        OpenNode(curIndex + 1);
    }

    int CountGunsServer(string server)
    {
        // Missing data counts as unowned: an empty string gives no guns, and short gun lists,
        // short skin lists or empty entries read as 0; for example "1,0,1;0,1" with three guns
        // gives 2 + 1 + 0 = 3.
        string[] gunsData = string.IsNullOrEmpty(server) ? new string[0] : server.Split(';');
        int count = 0;
        for (int i = 0; i < DataManager.instance.gunsInGame; i++)
        {
            string[] skinsData = i < gunsData.Length ? gunsData[i].Split(',') : new string[0];
            // Only the first five skins of each gun are counted, here and in the other helpers.
            for (int j = 0; j < 5; j++)
            {
                int data = j < skinsData.Length && !string.IsNullOrEmpty(skinsData[j]) ? int.Parse(skinsData[j]) : 0;
                if (data == 1)
                    count++;
            }
        }
        return count;
    }

    int CountGunsLocal()
    {
        int count = 0;
        for (int i = 0; i < DataManager.instance.gunsInGame; i++)
        {
            for (int j = 0; j < 5; j++)
            {
                int data = DataManager.instance.GetGunSkin(i, j);
                if (data == 1)
                    count++;
            }
        }
        return count;
    }

    /// <summary>
    /// A skin counts as owned when either side has 1; it is then also marked owned locally, and the
    /// rebuilt string drops the trailing ','s and ';'. For example, local "1,0,0,0,0" with cloud
    /// "0,1" gives "1,1,0,0,0".
    /// </summary>
    string MergeGuns(string server)
    {
        string[] gunsData = string.IsNullOrEmpty(server) ? new string[0] : server.Split(';');
        string res = string.Empty;
        for (int i = 0; i < DataManager.instance.gunsInGame; i++)
        {
            string[] skinsData = i < gunsData.Length ? gunsData[i].Split(',') : new string[0];
            for (int j = 0; j < 5; j++)
            {
                int local = DataManager.instance.GetGunSkin(i, j);
                int cloud = j < skinsData.Length && !string.IsNullOrEmpty(skinsData[j]) ? int.Parse(skinsData[j]) : 0;
                if (local == 1 || cloud == 1)
                {
                    res += "1";
                    DataManager.instance.SetGunSkin(i, j, 1);
                }
                else
                    res += "0";
                res += ",";
            }
            res = res.Remove(res.Length - 1);
            res += ";";
        }
        res = res.Remove(res.Length - 1);
        return res;
    }

    public void MergeData()
    {
        string gunsData = MergeGuns(NPBinding.CloudServices.GetString(kGunsKey));
        NPBinding.CloudServices.SetString(kGunsKey, gunsData);

        // The stored value is compared raw, without the display offset, and the larger level is
        // written back so both sides match.
        int cloudLvl = (int)NPBinding.CloudServices.GetLong(kLvlKey);
        if (cloudLvl > DataManager.instance.curLevel)
        {
            DataManager.instance.curLevel = cloudLvl;
        }
        NPBinding.CloudServices.SetLong(kLvlKey, DataManager.instance.curLevel);

        // The canvas is refreshed from the merged local data before syncing and moving on to the
        // next panel.
        sc.UpdateAfterSync();
        CloudSynchronise();
        Next();
    }

    void CloudSynchronise()
    {
        NPBinding.CloudServices.Synchronise();
    }
}
