/*
 * Builds a preview of the assigned section under this GameObject's transform. GenerateLvl creates
 * a Section from the asset, which parses it fully, and then removes every child. It parses the
 * same JSON again into this component's own fields and walks the tile grid, adding bullet
 * positions to that Section. It places an empty "BalkaNode" marker for each Balka1 object. Finally
 * it renames the GameObject from the asset name's second and third underscore parts. The four
 * buttoned GenerateLvlN methods each pass one TextAsset array and its number to the overload
 * below.
 */
using EasyButtons;
using SimpleJSON;
using UnityEngine;

public class SectionBuilder : MonoBehaviour
{
    [SerializeField] private TextAsset section;
    [SerializeField] private Maps maps;
    [SerializeField] private Sections sections;

    private JSONNode LvlNode;
    private int mapWidth;
    private int mapHeight;
    /// <summary>
    /// Holds the Section made by the last GenerateLvl call. CreateBulletPos writes into it, so it
    /// must exist before CreateFloor runs.
    /// </summary>
    private Section sectionClass;

    private float GameScale = 1;


    public void GenerateLvl()
    {
        // Created first because CreateFloor, through CreateBulletPos, adds to this instance.
        sectionClass = new Section(section);

        // The count is read once and child 0 is destroyed each time. DestroyImmediate removes the
        // child at once, so the next child moves to index 0. A deferred Destroy would leave the
        // same child at index 0 on every pass.
        int n = transform.childCount;
        for (int i = 0; i < n; i++)
        {
            DestroyImmediate(transform.GetChild(0).gameObject);
        }


        LvlNode = JSON.Parse(section.text);
        mapWidth = LvlNode["layers"][0]["width"].AsInt;
        // Truncated to an int in the same way as in Section.
        mapHeight = (int) (LvlNode["layers"][0]["height"].AsInt * GameScale);
        var floor = LvlNode["layers"][0]["data"];
        var layer = LvlNode["layers"][1];


        CreateFloor(floor, transform);
        CheckItems(layer, transform);

        // Needs a second '_'-separated part that is numeric, otherwise parsing throws before the
        // rename.
        int sectionIndex = int.Parse(section.name.Split('_')[1]);

        sectionClass.sectionHeight = mapHeight;
        sectionClass.sectionIndex = sectionIndex;

        // Needs a third numeric part as well. Parts 2 and 5 give the name "Section_2_5".
        gameObject.name = "Section_" + sectionIndex + "_" + int.Parse(section.name.Split('_')[2]);
    }

    [SerializeField] private TextAsset[] sections1;
    [SerializeField] private TextAsset[] sections2;
    [SerializeField] private TextAsset[] sections3;
    [SerializeField] private TextAsset[] sections4;

    /// <summary>
    /// EasyButtons shows this method as an inspector button. AlwaysEnabled keeps it clickable in
    /// both edit and play mode.
    /// </summary>
    [Button(ButtonMode.AlwaysEnabled)]
    public void GenerateLvl1()
    {
        GenerateLvl(sections1, 1);
    }

    [Button(ButtonMode.AlwaysEnabled)]
    public void GenerateLvl2()
    {
        GenerateLvl(sections2, 2);
    }

    [Button(ButtonMode.AlwaysEnabled)]
    public void GenerateLvl3()
    {
        GenerateLvl(sections3, 3);
    }


    [Button(ButtonMode.AlwaysEnabled)]
    public void GenerateLvl4()
    {
        GenerateLvl(sections4, 4);
    }


    public void GenerateLvl(TextAsset[] asset, int s)
    {
    }

    private void CreateFloor(JSONNode floor, Transform tr)
    {
        int j = 0;
        for (int y = 0; y < mapHeight; y++)
        {
            for (int x = 0; x < mapWidth; x++, j++)
            {
                // Row-major lookup: with width 10, cell x 3, y 2 is entry 23.
                int index = floor[mapWidth * y + x].AsInt;

                //if end wall
                if (index == MapLayers.Coin)
                {
                }
                //if Fall
                else if (index == MapLayers.JumperToLeft)
                {
                }
                else if (index == MapLayers.JumperToRight)
                {
                }
                else if (index == MapLayers.JumperToUp)
                {
                }
                else if (index == MapLayers.Balk)
                {
                }
                else if (index == MapLayers.Exit)
                {
                }
                else if (index == MapLayers.Star)
                {
                }
                else if (index == MapLayers.Flipper)
                {
                }
                else if (index == MapLayers.BulletPos)
                {
                    // In this loop, only bullet tiles produce a result.
                    CreateBulletPos(x, y);
                }
                else if (index == MapLayers.DestroyBlock)
                {
                }
            }
        }
    }

    private void CheckItems(JSONNode layer, Transform tr)
    {
        var Objects = layer["objects"].AsArray;
        for (int i = 0; i < Objects.Count; i++)
        {
            var type = (string) Objects[i]["name"];
            // Converts pixels to cells by dividing by 32, as Section does.
            float x_ = Objects[i]["x"].AsFloat / 32 * GameScale;
            float y_ = Objects[i]["y"].AsFloat / 32 * GameScale;
            float w_ = Objects[i]["width"].AsFloat / 32 * GameScale;
            float h_ = Objects[i]["height"].AsFloat / 32 * GameScale;

            switch (type)
            {
                case "Rotator2":
                    break;
                case "Rotator4":
                    break;
                case "Balka1":
                    GameObject balkaNode = new GameObject();
                    balkaNode.name = "BalkaNode";
                    // The position is set in world space after parenting, so the marker lands at
                    // the formula's coordinates whatever the parent's transform is.
                    balkaNode.transform.parent = tr;
                    balkaNode.transform.position = new Vector3(x_ * GameScale - mapWidth / 2, -y_ * GameScale + mapHeight, 4);
                    break;
                case "WallJump":
                    break;
                case "GameOver":
                    break;
                case "Floor":
                    break;
            }
        }
    }


    /// <summary>
    /// Uses the same cell-to-world formula as Section, at z 0.
    /// </summary>
    private void CreateBulletPos(int x, int y)
    {
        sectionClass.bulletPos.Add(new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, 0));
    }


    /// <summary>
    /// Instantiates the prefab as a child of tr, places it at the cell and sets its rotation. With
    /// add true, it also turns the prefab's first child about Y using the per-cell angle that
    /// Section uses for coins.
    /// </summary>
    private void CreateObj(int x, int y, GameObject obj, Transform tr, Vector3 rot = new Vector3(), float z = 0,
        bool add = false)
    {
        GameObject newObj = Instantiate(obj, tr);
        newObj.transform.position = new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, z);
        newObj.transform.eulerAngles = rot;
        if (add)
        {
            newObj.transform.GetChild(0).transform.eulerAngles = new Vector3(0, 20 * x + 10 * -y, 0);
        }
    }

    /// <summary>
    /// Places a prefab at the cell without any rotation.
    /// </summary>
    private void CreateBlock(int x, int y, GameObject obj, Transform tr, float z = 0)
    {
        GameObject newObj = Instantiate(obj, tr);
        newObj.transform.position = new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, z);
    }

    /// <summary>
    /// Places and rotates a prefab like CreateObj. The add flag has no effect here.
    /// </summary>
    private void CreateRb(int x, int y, GameObject obj, Transform tr, Vector3 rot = new Vector3(), float z = 0,
        bool add = false)
    {
        GameObject newObj = Instantiate(obj, tr);
        newObj.transform.position = new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, z);
        newObj.transform.eulerAngles = rot;
    }
}
