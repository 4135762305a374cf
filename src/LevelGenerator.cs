/*
 * Builds a level from a JSON map held in the Maps asset. Layer 0 is a flat grid of tile codes that
 * CreateFloor reads row by row, layer 1 is a list of placed objects that CheckItems reads. Every
 * spawned prefab is parented to this transform and its transform is added to levelObjects, and
 * coins are also kept in coinsOnLevel. Grid cells map to world space as x*GameScale - mapWidth/2
 * and -y*GameScale + mapHeight, so row 0 is at the top. Coins whose index DataManager has saved
 * for this level are not spawned.
 */
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tile codes found in layer 0's data array. CreateFloor places nothing for DestroyBlock, BulletPos
/// or any value not listed here, including 0.
/// </summary>
public class MapLayers
{
    public const int Coin = 1;
    public const int BalkEmpty = 2;
    public const int Balk = 3;
    public const int DestroyBlock = 4;
    public const int JumperToUp = 5;

    public const int JumperToLeft = 6;
    public const int JumperToRight = 7;

    public const int Exit = 8;

    public const int Flipper = 21;
    public const int Bullet = 22;
    public const int BulletPos = 23;
    public const int Star = 24;

    public const int Gira = 25;
}

public class LevelGenerator : MonoBehaviour
{
    public Maps maps;
    private DataManager dm;
    public bool giraOnLevel;
    public SpriteRenderer levelFinish;
    public Color finishColor;

    /// <summary>
    /// Each spawned object's transform, in creation order: grid tiles first, then the objects from
    /// layer 1.
    /// </summary>
    public List<Transform> levelObjects = new List<Transform>();
    public List<Coin> coinsOnLevel = new List<Coin>();

    /// <summary>
    /// Stays at 1 in the shown code, so grid and pixel conversions leave values unchanged.
    /// </summary>
    private float GameScale = 1;

    private JSONNode LvlNode;
    private int mapWidth;
    private int mapHeight;

    private int curLvl;
    /// <summary>
    /// Counts star tiles across GenerateLvl calls, since it is never reset here.
    /// </summary>
    private int curStars;

    /// <summary>
    /// index must be valid for maps.Lvls. mapWidth and mapHeight have to be set before CreateFloor
    /// and CheckItems run, because both use them in every position.
    /// </summary>
    public void GenerateLvl(int index)
    {
        // Cached first because CreateCoin reads the collected-coin lists from it.
        dm = DataManager.instance;

        LvlNode = JSON.Parse(maps.Lvls[index].text);
        curLvl = index;

        var layers = LvlNode["layers"];

        mapWidth = layers[0]["width"].AsInt;
        // Cast to int after scaling, so with GameScale 1 it is just the layer height.
        mapHeight = (int)(layers[0]["height"].AsInt * GameScale);

        var worldLayer = layers[0]["data"];
        // Layer 1 is passed whole, and CheckItems reads its "objects" array.
        var objLayers = layers[1];

        CreateFloor(worldLayer);
        CheckItems(objLayers);
    }

    /// <summary>
    /// Scans the grid in row-major order, y outer and x inner, and spawns one prefab per recognised
    /// tile code.
    /// </summary>
    void CreateFloor(JSONNode floor)
    {
        // Starts at 0 and is incremented before use, so the first coin in scan order gets index 1.
        // Moving a coin tile in the map changes the indices of the coins after it, and those
        // indices are what DataManager stores.
        int coinId = 0;

        for (int y = 0; y < mapHeight; y++)
        {
            for (int x = 0; x < mapWidth; x++)
            {
                // Row-major index: with mapWidth 9, cell (2, 3) is data[29].
                int pos = mapWidth * y + x;
                int node = floor[pos].AsInt;

                if (node == MapLayers.Coin)
                {
                    coinId++;
                    CreateCoin(x, y, coinId);
                } else if (node == MapLayers.JumperToLeft)
                {
                    // Left jumpers are tilted +45 degrees around Z and right jumpers -45, while up
                    // jumpers stay at 0.
                    CreateJumper(x, y, maps.jumper, new Vector3(0, 0, 45));
                } else if (node == MapLayers.JumperToRight)
                {
                    CreateJumper(x, y, maps.jumper, new Vector3(0, 0, -45));
                } else if (node == MapLayers.JumperToUp)
                {
                    CreateJumper(x, y, maps.jumper, new Vector3(0, 0, 0));
                } else if (node == MapLayers.BalkEmpty || node == MapLayers.Balk)
                {
                    // Both balk codes use the same prefab, turned 180 degrees on Y and pushed to z
                    // = 4.
                    CreateObj(x, y, maps.balk, new Vector3(0, 180, 0), 4);
                } else if (node == MapLayers.Exit)
                {
                    CreateExit(x, y);
                } else if (node == MapLayers.Star)
                {
                    // Only the first three star tiles spawn a star. Later ones still increase
                    // curStars.
                    if (curStars < 3)
                    {
                        CreateObj(x, y, maps.star);
                    }

                    curStars++;
                } else if (node == MapLayers.Flipper)
                {
                    CreateObj(x, y, maps.fliper, new Vector3(0, 180, 0), 3);
                } else if (node == MapLayers.Bullet)
                {
                    CreateObj(x, y, maps.bullet);
                } else if (node == MapLayers.Gira)
                {
                    // Gira tiles spawn nothing; they only set the flag.
                    giraOnLevel = true;
                }
            }
        }
    }
    
    /// <summary>
    /// Reads the object layer, whose positions and sizes are in 32-pixel units, and spawns a
    /// rotator or mover prefab chosen by the object's name and its "Distance" property.
    /// </summary>
    void CheckItems(JSONNode layer)
    {
        var objectsNode = layer["objects"].AsArray;

        for (int i = 0; i < objectsNode.Count; i++)
        {
            string objName = objectsNode[i]["name"];

            // Pixels to tiles: x = 96 becomes 3.
            var oPosX = objectsNode[i]["x"].AsFloat / 32 * GameScale;
            var oPosY = objectsNode[i]["y"].AsFloat / 32 * GameScale;

            var objWidth = objectsNode[i]["width"].AsFloat / 32 * GameScale;
            var objHeigth = objectsNode[i]["height"].AsFloat / 32 * GameScale;

            // Rotator2 and Rotator4 accept Distance 2 to 6, and Balka1 accepts 2 to 4. Any other
            // name or Distance spawns nothing.
            if (objName == "Rotator2")
            {
                if (objectsNode[i]["properties"]["Distance"].AsInt == 2)
                {
                    Rotator rotator = Instantiate(maps.rotator_2, this.transform);
                    // Example with mapWidth 10, mapHeight 20 and pixel position (96, 64): the tile
                    // position is (3, 2), which gives world (-2, 18, 4). The Y sign is flipped
                    // because map Y grows downward.
                    rotator.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    // The Rotator then adds this many degrees per frame at 60 fps around Z.
                    rotator.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    levelObjects.Add(rotator.transform);
                } else if (objectsNode[i]["properties"]["Distance"].AsInt == 3)
                {
                    Rotator rotator = Instantiate(maps.rotator_3, this.transform);
                    rotator.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    rotator.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    levelObjects.Add(rotator.transform);
                }
                else if (objectsNode[i]["properties"]["Distance"].AsInt == 4)
                {
                    Rotator rotator = Instantiate(maps.rotator_4, this.transform);
                    rotator.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    rotator.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    levelObjects.Add(rotator.transform);
                }
                else if (objectsNode[i]["properties"]["Distance"].AsInt == 5)
                {
                    Rotator rotator = Instantiate(maps.rotator_5, this.transform);
                    rotator.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    rotator.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    levelObjects.Add(rotator.transform);
                }
                else if (objectsNode[i]["properties"]["Distance"].AsInt == 6)
                {
                    Rotator rotator = Instantiate(maps.rotator_6, this.transform);
                    rotator.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    rotator.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    levelObjects.Add(rotator.transform);
                }
            } else if (objName == "Rotator4")
            {
                 if (objectsNode[i]["properties"]["Distance"].AsInt == 2)
                 {
                     Rotator rotator = Instantiate(maps.rotator2_2, this.transform);
                     rotator.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                     rotator.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                     levelObjects.Add(rotator.transform);
                 } else if (objectsNode[i]["properties"]["Distance"].AsInt == 3)
                {
                     Rotator rotator = Instantiate(maps.rotator2_3, this.transform);
                     rotator.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                     rotator.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                     levelObjects.Add(rotator.transform);
                } else if (objectsNode[i]["properties"]["Distance"].AsInt == 4)
                {
                     Rotator rotator = Instantiate(maps.rotator2_4, this.transform);
                     rotator.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                     rotator.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                     levelObjects.Add(rotator.transform);
                }
                else if (objectsNode[i]["properties"]["Distance"].AsInt == 5)
                {
                    Rotator rotator = Instantiate(maps.rotator2_5, this.transform);
                    rotator.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    rotator.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    levelObjects.Add(rotator.transform);
                }
                else if (objectsNode[i]["properties"]["Distance"].AsInt == 6)
                {
                    Rotator rotator = Instantiate(maps.rotator2_6, this.transform);
                    rotator.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    rotator.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    levelObjects.Add(rotator.transform);
                }
            }
            else if (objName == "Balka1")
            {
                // The Distance value both chooses the prefab length and becomes the mover's travel
                // range.
                if (objectsNode[i]["properties"]["Distance"].AsInt == 2)
                {
                    Mover mover = Instantiate(maps.mover_2, this.transform);
                    mover.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    // Angle rotates the mover's whole path around Z. Mover moves along its local
                    // X.
                    mover.transform.eulerAngles = new Vector3(0, 0, objectsNode[i]["properties"]["Angle"].AsInt);
                    // Mover travels from -range to +range, so Distance 3 gives a 6-unit sweep.
                    mover.range = objectsNode[i]["properties"]["Distance"].AsFloat;
                    mover.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    mover.sleep = objectsNode[i]["properties"]["Sleep"].AsFloat;
                    // The sign of Speed picks the starting direction and its size becomes the
                    // speed: Speed -1.5 gives side -1 and speed 1.5.
                    mover.side = mover.speed > 0 ? 1 : -1;
                    mover.speed = Mathf.Abs(mover.speed);
                    // Instantiate has already run OnEnable by this point, so this flag only
                    // matters the next time the object is enabled. Whatever coroutine is running
                    // still picks up the fields set here, because it reads them on every frame.
                    mover.autoStart = true;

                    levelObjects.Add(mover.transform);
                } else if (objectsNode[i]["properties"]["Distance"].AsInt == 3)
                {
                    Mover mover = Instantiate(maps.mover_3, this.transform);
                    mover.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    mover.transform.eulerAngles = new Vector3(0, 0, objectsNode[i]["properties"]["Angle"].AsInt);
                    mover.range = objectsNode[i]["properties"]["Distance"].AsFloat;
                    mover.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    mover.sleep = objectsNode[i]["properties"]["Sleep"].AsFloat;
                    mover.side = mover.speed > 0 ? 1 : -1;
                    mover.speed = Mathf.Abs(mover.speed);
                    mover.autoStart = true;

                    levelObjects.Add(mover.transform);
                } else if (objectsNode[i]["properties"]["Distance"].AsInt == 4)
                {
                    Mover mover = Instantiate(maps.mover_4, this.transform);
                    mover.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    mover.transform.eulerAngles = new Vector3(0, 0, objectsNode[i]["properties"]["Angle"].AsInt);
                    mover.range = objectsNode[i]["properties"]["Distance"].AsFloat;
                    mover.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    mover.sleep = objectsNode[i]["properties"]["Sleep"].AsFloat;
                    mover.side = mover.speed > 0 ? 1 : -1;
                    mover.speed = Mathf.Abs(mover.speed);
                    mover.autoStart = true;

                    levelObjects.Add(mover.transform);
                }
            }
        }
    }

    /// <summary>
    /// Generic placement for grid tiles. rot is applied as world Euler angles, and z sets depth (0
    /// unless the caller passes one).
    /// </summary>
    void CreateObj(int x, int y, ObjectController prefab, Vector3 rot = new Vector3(), int z = 0)
    {
        ObjectController placed = Instantiate(prefab, this.transform);
        // With mapWidth 9 (9/2 = 4 in integer division) and mapHeight 20, tile (0, 0) lands at
        // (-4, 20) and tile (8, 19) lands at (4, 1).
        placed.transform.position = new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, z);
        placed.transform.eulerAngles = rot;
        levelObjects.Add(placed.transform);
    }
    void CreateJumper(int x, int y, Jumper prefab, Vector3 rot = new Vector3(), int z = 0)
    {
        Jumper jump = Instantiate(prefab, this.transform);
        // The jumper's index is its instance ID, not a grid position.
        jump.index = jump.gameObject.GetInstanceID();
        jump.transform.position = new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, z);
        jump.transform.eulerAngles = rot;
        levelObjects.Add(jump.transform);
    }

    /// <summary>
    /// Spawns a coin unless its index is already in DataManager's list for the current level.
    /// </summary>
    void CreateCoin(int x, int y, int coinIndex)
    {
        bool active = true;

        // There is a saved list for level curLvl only when the count is at least curLvl + 1. Level
        // 2, for example, needs three entries.
        if (dm.lvlsCoins.Count >= curLvl + 1)
        {
            for (int i = 0; i < dm.lvlsCoins[curLvl].Count; i++)
            {
                if (dm.lvlsCoins[curLvl][i] == coinIndex)
                {
                    active = false;
                    break;
                }
            }
        }

        if (active)
        {
            Coin coin = Instantiate(maps.coin, this.transform);
            coin.coinIndex = coinIndex;
            coin.transform.position = new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, 0);
            // Gives neighbouring coins different starting Y angles.
            coin.SetRot(20 * x + 10 * -y);
            levelObjects.Add(coin.transform);
            coinsOnLevel.Add(coin);
        }
    }

    /// <summary>
    /// Places the exit sprite and scales it to the width of the camera view at the plane z = 0.
    /// Only the last exit tile in scan order is kept in levelFinish.
    /// </summary>
    void CreateExit(int x, int y)
    {
        levelFinish = Instantiate(maps.exit, this.transform);
        levelFinish.transform.position = new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, 0);

        // Frustum height at distance d is 2*d*tan(fov/2), with d = -camera z. At z = -10 and fov
        // 60 this gives 2*10*tan(30°) ≈ 11.55.
        float height = 2.0f * -Camera.main.transform.position.z * Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float width = height * Camera.main.aspect;

        // Both axes use the view width divided by the sprite height, so the scale is uniform.
        // Aspect 0.5625 gives a width of about 6.50, which means a scale of 6.50 for a sprite 1
        // unit high.
        levelFinish.transform.localScale = new Vector3(width / levelFinish.sprite.bounds.size.y, width / levelFinish.sprite.bounds.size.y, 1);
    }
}
