/*
 * Parses one section's JSON text asset into spawn data without creating any GameObjects. Layer 0
 * is a grid of tile ids read row by row. Coins, jumpers, balks and flippers become dictionaries in
 * sectionObjects, and BulletPos tiles become points in bulletPos. Layer 1 holds named objects with
 * pixel coordinates, which become rotator and mover dictionaries. All parsing happens in the
 * constructor. activeObjects is filled from outside, and DisactivateSection turns those objects
 * off and starts a fresh list.
 */
using System.Collections.Generic;
using EasyButtons;
using SimpleJSON;
using UnityEngine;

[System.Serializable]
public class Section
{
    public int sectionIndex;
    public int sectionHeight = 3;
    /// <summary>
    /// Each entry maps ObjectKey constants to boxed values. Every entry has index, posXYZ and
    /// rotation. Rotators add speed, and movers add range, speed and sleep. Readers must cast each
    /// value back to its type.
    /// </summary>
    public List<Dictionary<int, object>> sectionObjects = new List<Dictionary<int, object>>();

    /// <summary>
    /// Filled from BulletPos tiles at z 3.
    /// </summary>
    public List<Vector3> bulletPos = new List<Vector3>();
    public float posY;
    /// <summary>
    /// Nothing in this class adds to this list. Other code adds the live controllers for the
    /// section, and DisactivateSection empties it.
    /// </summary>
    public List<ObjectController> activeObjects = new List<ObjectController>();
    public Vector3 curBulletPos = Vector3.zero;

    private JSONNode LvlNode;
    private int mapWidth;
    private int mapHeight;


    /// <summary>
    /// With a value of 1, every multiplication by GameScale leaves coordinates unchanged.
    /// </summary>
    private float GameScale = 1;



    public Section(TextAsset asset)
    {
        LvlNode = JSON.Parse(asset.text);
        mapWidth = LvlNode["layers"][0]["width"].AsInt;
        // The product is truncated to an int, so a GameScale that is not an integer would drop
        // part of a row.
        mapHeight = (int) (LvlNode["layers"][0]["height"].AsInt * GameScale);
        var floor = LvlNode["layers"][0]["data"];
        var layer = LvlNode["layers"][1];
        // Takes the second '_'-separated part of the asset name. A name whose second part is 2
        // yields section 2. A name without an underscore throws IndexOutOfRangeException, and a
        // part that is not numeric throws FormatException.
        int sectionIndexLocal = int.Parse(asset.name.Split('_')[1]);


        sectionHeight = mapHeight;
        sectionIndex = sectionIndexLocal;

        // The floor is read first, so grid objects come before layer-1 objects in sectionObjects.
        CreateFloor(floor);
        CheckItems(layer);
    }

    private void CreateFloor(JSONNode floor)
    {
        int j = 0;
        for (int y = 0; y < mapHeight; y++)
        {
            for (int x = 0; x < mapWidth; x++, j++)
            {
                // The grid is stored row-major: with mapWidth 10, cell x 3, y 2 is entry 23.
                int index = floor[mapWidth * y + x].AsInt;

                //if end wall
                if (index == MapLayers.Coin)
                {
                    // Coins spin about Y with a starting angle that varies by cell. At x 2, y 1
                    // the angle is 20·2 − 10·1 = 30°, so neighbouring coins are offset from each
                    // other.
                    Dictionary<int, object> dic = new Dictionary<int, object>();
                    dic.Add(ObjectKey.index, ObjectIndex.coin);
                    dic.Add(ObjectKey.rotation, new Vector3(0, 20 * x + 10 * -y, 0));
                    // mapWidth / 2 is integer division, so with a width of 7 the columns run from
                    // −3 to 3. Row 0 maps to mapHeight and the bottom row maps to 1, so the grid's
                    // top is the highest point in the world.
                    dic.Add(ObjectKey.posXYZ, new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, 0));
                    sectionObjects.Add(dic);
                }
                else if (index == MapLayers.JumperToLeft)
                {
                    //ширення
                    Dictionary<int, object> dic = new Dictionary<int, object>();
                    dic.Add(ObjectKey.index, ObjectIndex.jumper);
                    // All three jumper tiles share ObjectIndex.jumper and differ only in Z
                    // rotation: 45° for left, −45° for right and 0° for up.
                    dic.Add(ObjectKey.rotation, new Vector3(0, 0, 45));
                    dic.Add(ObjectKey.posXYZ, new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, 0));
                    sectionObjects.Add(dic);
                }
                else if (index == MapLayers.JumperToRight)
                {
                    //ширення
                    Dictionary<int, object> dic = new Dictionary<int, object>();
                    dic.Add(ObjectKey.index, ObjectIndex.jumper);
                    dic.Add(ObjectKey.rotation, new Vector3(0, 0, -45));
                    dic.Add(ObjectKey.posXYZ, new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, 0));
                    sectionObjects.Add(dic);
                }
                else if (index == MapLayers.JumperToUp)
                {
                    //ширення
                    Dictionary<int, object> dic = new Dictionary<int, object>();
                    dic.Add(ObjectKey.index, ObjectIndex.jumper);
                    dic.Add(ObjectKey.rotation, new Vector3(0, 0, 0));
                    dic.Add(ObjectKey.posXYZ, new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, 0));
                    sectionObjects.Add(dic);
                }
                else if (index == MapLayers.Balk)
                {
                    //GameOver
                    Dictionary<int, object> dic = new Dictionary<int, object>();
                    dic.Add(ObjectKey.index, ObjectIndex.balk);
                    // Balks sit at z 4 and flippers at z 3, while coins and jumpers stay at z 0.
                    dic.Add(ObjectKey.posXYZ, new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, 4));
                    dic.Add(ObjectKey.rotation, new Vector3(0, 0, 0));
                    sectionObjects.Add(dic);
                }
                else if (index == MapLayers.Flipper)
                {
                    //Вбиває
                    Dictionary<int, object> dic = new Dictionary<int, object>();
                    dic.Add(ObjectKey.index, ObjectIndex.fliper);
                    dic.Add(ObjectKey.posXYZ, new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, 3));
                    dic.Add(ObjectKey.rotation, new Vector3(0, 0, 0));
                    sectionObjects.Add(dic);
                }
                else if (index == MapLayers.BulletPos)
                {
                    // Bullet positions are stored as bare points rather than object dictionaries.
                    bulletPos.Add(new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, 3));
                }
            }
        }
    }

    private void CheckItems(JSONNode layer)
    {
        // Objects on layer 1 carry a name, pixel x and y, and a properties block.
        var Objects = layer["objects"].AsArray;
        for (int i = 0; i < Objects.Count; i++)
        {
            var type = (string) Objects[i]["name"];
            // Pixel coordinates are divided by 32 to give cells: x 96 becomes 3 and y 64 becomes
            // 2. With mapHeight 12, the object is then placed at y 12 − 2 = 10.
            float x_ = Objects[i]["x"].AsFloat / 32 * GameScale;
            float y_ = Objects[i]["y"].AsFloat / 32 * GameScale;

            // Names other than the three cases below, and Distance values other than 2, 3 or 4,
            // add nothing.
            switch (type)
            {
                // Distance chooses among rotator_2, rotator_3 and rotator_4. Speed is copied as a
                // float, and rotation is always zero.
                case "Rotator2":
                    //Ствол
                    if (Objects[i]["properties"]["Distance"].AsInt == 2)
                    {
                        //Верх
                        Dictionary<int, object> dic = new Dictionary<int, object>();
                        dic.Add(ObjectKey.index, ObjectIndex.rotator_2);
                        dic.Add(ObjectKey.posXYZ, new Vector3(x_ * GameScale - mapWidth / 2, -y_ * GameScale + mapHeight, 4));
                        dic.Add(ObjectKey.rotation, new Vector3(0, 0, 0));
                        dic.Add(ObjectKey.speed, Objects[i]["properties"]["Speed"].AsFloat);
                        sectionObjects.Add(dic);
                    }
                    else if (Objects[i]["properties"]["Distance"].AsInt == 3)
                    {
                        //Низ
                        Dictionary<int, object> dic = new Dictionary<int, object>();
                        dic.Add(ObjectKey.index, ObjectIndex.rotator_3);
                        dic.Add(ObjectKey.posXYZ, new Vector3(x_ * GameScale - mapWidth / 2, -y_ * GameScale + mapHeight, 4));
                        dic.Add(ObjectKey.rotation, new Vector3(0, 0, 0));
                        dic.Add(ObjectKey.speed, Objects[i]["properties"]["Speed"].AsFloat);
                        sectionObjects.Add(dic);
                    }
                    else if (Objects[i]["properties"]["Distance"].AsInt == 4)
                    {
                        //Низ
                        Dictionary<int, object> dic = new Dictionary<int, object>();
                        dic.Add(ObjectKey.index, ObjectIndex.rotator_4);
                        dic.Add(ObjectKey.posXYZ, new Vector3(x_ * GameScale - mapWidth / 2, -y_ * GameScale + mapHeight, 4));
                        dic.Add(ObjectKey.rotation, new Vector3(0, 0, 0));
                        dic.Add(ObjectKey.speed, Objects[i]["properties"]["Speed"].AsFloat);
                        sectionObjects.Add(dic);
                    }

                    break;
                // Same mapping as Rotator2, but to the rotator2_2, rotator2_3 and rotator2_4 ids.
                case "Rotator4":
                    //Ствол
                    if (Objects[i]["properties"]["Distance"].AsInt == 2)
                    {
                        //Верх
                        Dictionary<int, object> dic = new Dictionary<int, object>();
                        dic.Add(ObjectKey.index, ObjectIndex.rotator2_2);
                        dic.Add(ObjectKey.posXYZ, new Vector3(x_ * GameScale - mapWidth / 2, -y_ * GameScale + mapHeight, 4));
                        dic.Add(ObjectKey.speed, Objects[i]["properties"]["Speed"].AsFloat);
                        dic.Add(ObjectKey.rotation, new Vector3(0, 0, 0));
                        sectionObjects.Add(dic);
                    }
                    else if (Objects[i]["properties"]["Distance"].AsInt == 3)
                    {
                        //Низ
                        Dictionary<int, object> dic = new Dictionary<int, object>();
                        dic.Add(ObjectKey.index, ObjectIndex.rotator2_3);
                        dic.Add(ObjectKey.posXYZ, new Vector3(x_ * GameScale - mapWidth / 2, -y_ * GameScale + mapHeight, 4));
                        dic.Add(ObjectKey.speed, Objects[i]["properties"]["Speed"].AsFloat);
                        dic.Add(ObjectKey.rotation, new Vector3(0, 0, 0));
                        sectionObjects.Add(dic);
                    }
                    else if (Objects[i]["properties"]["Distance"].AsInt == 4)
                    {
                        //Верх
                        Dictionary<int, object> dic = new Dictionary<int, object>();
                        dic.Add(ObjectKey.index, ObjectIndex.rotator2_4);
                        dic.Add(ObjectKey.posXYZ, new Vector3(x_ * GameScale - mapWidth / 2, -y_ * GameScale + mapHeight, 4));
                        dic.Add(ObjectKey.speed, Objects[i]["properties"]["Speed"].AsFloat);
                        dic.Add(ObjectKey.rotation, new Vector3(0, 0, 0));
                        sectionObjects.Add(dic);
                    }

                    break;
                // Distance chooses the mover id and is also stored as the float range. Angle
                // becomes the Z rotation, and Speed and Sleep are copied.
                case "Balka1":
                    if (Objects[i]["properties"]["Distance"].AsInt == 2)
                    {
                        //Balka
                        Dictionary<int, object> dic = new Dictionary<int, object>();
                        dic.Add(ObjectKey.index, ObjectIndex.mover_2);
                        dic.Add(ObjectKey.posXYZ, new Vector3(x_ * GameScale - mapWidth / 2, -y_ * GameScale + mapHeight, 4));
                        dic.Add(ObjectKey.rotation, new Vector3(0, 0, Objects[i]["properties"]["Angle"].AsInt));
                        dic.Add(ObjectKey.range, Objects[i]["properties"]["Distance"].AsFloat);
                        dic.Add(ObjectKey.speed, Objects[i]["properties"]["Speed"].AsFloat);
                        dic.Add(ObjectKey.sleep, Objects[i]["properties"]["Sleep"].AsFloat);
                        sectionObjects.Add(dic);
                    }
                    else if (Objects[i]["properties"]["Distance"].AsInt == 3)
                    {
                        //Balka
                        Dictionary<int, object> dic = new Dictionary<int, object>();
                        dic.Add(ObjectKey.index, ObjectIndex.mover_3);
                        dic.Add(ObjectKey.posXYZ, new Vector3(x_ * GameScale - mapWidth / 2, -y_ * GameScale + mapHeight, 4));
                        dic.Add(ObjectKey.rotation, new Vector3(0, 0, Objects[i]["properties"]["Angle"].AsInt));
                        dic.Add(ObjectKey.range, Objects[i]["properties"]["Distance"].AsFloat);
                        dic.Add(ObjectKey.speed, Objects[i]["properties"]["Speed"].AsFloat);
                        dic.Add(ObjectKey.sleep, Objects[i]["properties"]["Sleep"].AsFloat);
                        sectionObjects.Add(dic);
                    }
                    else if (Objects[i]["properties"]["Distance"].AsInt == 4)
                    {
                        //Balka
                        Dictionary<int, object> dic = new Dictionary<int, object>();
                        dic.Add(ObjectKey.index, ObjectIndex.mover_4);
                        dic.Add(ObjectKey.posXYZ, new Vector3(x_ * GameScale - mapWidth / 2, -y_ * GameScale + mapHeight, 4));
                        dic.Add(ObjectKey.rotation, new Vector3(0, 0, Objects[i]["properties"]["Angle"].AsInt));
                        dic.Add(ObjectKey.range, Objects[i]["properties"]["Distance"].AsFloat);
                        dic.Add(ObjectKey.speed, Objects[i]["properties"]["Speed"].AsFloat);
                        dic.Add(ObjectKey.sleep, Objects[i]["properties"]["Sleep"].AsFloat);
                        sectionObjects.Add(dic);
                    }

                    break;
            }
        }
    }

    public void DisactivateSection()
    {
        // Each controller gets TurnOff. The field then points to a new empty list, so a second
        // call does not turn the same objects off again.
        for (int i = 0; i < activeObjects.Count; i++)
        {
            activeObjects[i].TurnOff();
        }

        activeObjects = new List<ObjectController>();
    }
}
