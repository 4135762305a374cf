using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;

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

    public List<Transform> levelObjects = new List<Transform>();
    public List<Coin> coinsOnLevel = new List<Coin>();

    private float GameScale = 1;

    private JSONNode LvlNode;
    private int mapWidth;
    private int mapHeight;

    private int curLvl;
    private int curStars;

    public void GenerateLvl(int index)
    {
        dm = DataManager.instance;

        LvlNode = JSON.Parse(maps.Lvls[index].text);
        curLvl = index;

        var layers = LvlNode["layers"];

        mapWidth = layers[0]["width"].AsInt;
        mapHeight = (int)(layers[0]["height"].AsInt * GameScale);

        var worldLayer = layers[0]["data"];
        var objLayers = layers[1];

        CreateFloor(worldLayer);
        CheckItems(objLayers);
    }

    void CreateFloor(JSONNode floor)
    {
        int id = 0;
        int coinId = 0;

        for (int y = 0; y < mapHeight; y++)
        {
            for (int x = 0; x < mapWidth; x++)
            {
                int pos = mapWidth * y + x;
                int node = floor[pos].AsInt;

                if (node == MapLayers.Coin)
                {
                    coinId++;
                    CreateCoin(x, y, coinId);
                } else if (node == MapLayers.JumperToLeft)
                {
                    CreateJumper(x, y, maps.jumper, new Vector3(0, 0, 45));
                } else if (node == MapLayers.JumperToRight)
                {
                    CreateJumper(x, y, maps.jumper, new Vector3(0, 0, -45));
                } else if (node == MapLayers.JumperToUp)
                {
                    CreateJumper(x, y, maps.jumper, new Vector3(0, 0, 0));
                } else if (node == MapLayers.BalkEmpty || node == MapLayers.Balk)
                {
                    CreateObj(x, y, maps.balk, new Vector3(0, 180, 0), 4);
                } else if (node == MapLayers.Exit)
                {
                    CreateExit(x, y);
                } else if (node == MapLayers.Star)
                {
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
                    giraOnLevel = true;
                }
                
                id++;
            }
        }
    }
    
    void CheckItems(JSONNode layer)
    {
        var objectsNode = layer["objects"].AsArray;

        for (int i = 0; i < objectsNode.Count; i++)
        {
            string objName = objectsNode[i]["name"];

            var oPosX = objectsNode[i]["x"].AsFloat / 32 * GameScale;
            var oPosY = objectsNode[i]["y"].AsFloat / 32 * GameScale;

            var objWidth = objectsNode[i]["width"].AsFloat / 32 * GameScale;
            var objHeigth = objectsNode[i]["height"].AsFloat / 32 * GameScale;

            if (objName == "Rotator2")
            {
                if (objectsNode[i]["properties"]["Distance"].AsInt == 2)
                {
                    Rotator obj2 = Instantiate(maps.rotator_2, this.transform);
                    obj2.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    obj2.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    levelObjects.Add(obj2.transform);
                } else if (objectsNode[i]["properties"]["Distance"].AsInt == 3)
                {
                    Rotator obj2 = Instantiate(maps.rotator_3, this.transform);
                    obj2.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    obj2.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    levelObjects.Add(obj2.transform);
                }
                else if (objectsNode[i]["properties"]["Distance"].AsInt == 4)
                {
                    Rotator obj2 = Instantiate(maps.rotator_4, this.transform);
                    obj2.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    obj2.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    levelObjects.Add(obj2.transform);
                }
                else if (objectsNode[i]["properties"]["Distance"].AsInt == 5)
                {
                    Rotator obj2 = Instantiate(maps.rotator_5, this.transform);
                    obj2.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    obj2.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    levelObjects.Add(obj2.transform);
                }
                else if (objectsNode[i]["properties"]["Distance"].AsInt == 6)
                {
                    Rotator obj2 = Instantiate(maps.rotator_6, this.transform);
                    obj2.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    obj2.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    levelObjects.Add(obj2.transform);
                }
            } else if (objName == "Rotator4")
            {
                 if (objectsNode[i]["properties"]["Distance"].AsInt == 2)
                 {
                     Rotator obj4 = Instantiate(maps.rotator2_2, this.transform);
                     obj4.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                     obj4.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                     levelObjects.Add(obj4.transform);
                 } else if (objectsNode[i]["properties"]["Distance"].AsInt == 3)
                {
                     Rotator obj4 = Instantiate(maps.rotator2_3, this.transform);
                     obj4.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                     obj4.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                     levelObjects.Add(obj4.transform);
                } else if (objectsNode[i]["properties"]["Distance"].AsInt == 4)
                {
                     Rotator obj4 = Instantiate(maps.rotator2_4, this.transform);
                     obj4.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                     obj4.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                     levelObjects.Add(obj4.transform);
                }
                else if (objectsNode[i]["properties"]["Distance"].AsInt == 5)
                {
                    Rotator obj4 = Instantiate(maps.rotator2_5, this.transform);
                    obj4.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    obj4.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    levelObjects.Add(obj4.transform);
                }
                else if (objectsNode[i]["properties"]["Distance"].AsInt == 6)
                {
                    Rotator obj4 = Instantiate(maps.rotator2_6, this.transform);
                    obj4.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    obj4.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    levelObjects.Add(obj4.transform);
                }
            }
            else if (objName == "Balka1")
            {
                if (objectsNode[i]["properties"]["Distance"].AsInt == 2)
                {
                    Mover obj2 = Instantiate(maps.mover_2, this.transform);
                    obj2.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    obj2.transform.eulerAngles = new Vector3(0, 0, objectsNode[i]["properties"]["Angle"].AsInt);
                    obj2.range = objectsNode[i]["properties"]["Distance"].AsFloat;
                    obj2.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    obj2.sleep = objectsNode[i]["properties"]["Sleep"].AsFloat;
                    obj2.side = obj2.speed > 0 ? 1 : -1;
                    obj2.speed = Mathf.Abs(obj2.speed);
                    obj2.autoStart = true;

                    levelObjects.Add(obj2.transform);
                } else if (objectsNode[i]["properties"]["Distance"].AsInt == 3)
                {
                    Mover obj3 = Instantiate(maps.mover_3, this.transform);
                    obj3.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    obj3.transform.eulerAngles = new Vector3(0, 0, objectsNode[i]["properties"]["Angle"].AsInt);
                    obj3.range = objectsNode[i]["properties"]["Distance"].AsFloat;
                    obj3.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    obj3.sleep = objectsNode[i]["properties"]["Sleep"].AsFloat;
                    obj3.side = obj3.speed > 0 ? 1 : -1;
                    obj3.speed = Mathf.Abs(obj3.speed);
                    obj3.autoStart = true;

                    levelObjects.Add(obj3.transform);
                } else if (objectsNode[i]["properties"]["Distance"].AsInt == 4)
                {
                    Mover obj4 = Instantiate(maps.mover_4, this.transform);
                    obj4.transform.position = new Vector3(oPosX * GameScale - mapWidth / 2, -oPosY * GameScale + mapHeight, 4);
                    obj4.transform.eulerAngles = new Vector3(0, 0, objectsNode[i]["properties"]["Angle"].AsInt);
                    obj4.range = objectsNode[i]["properties"]["Distance"].AsFloat;
                    obj4.speed = objectsNode[i]["properties"]["Speed"].AsFloat;
                    obj4.sleep = objectsNode[i]["properties"]["Sleep"].AsFloat;
                    obj4.side = obj4.speed > 0 ? 1 : -1;
                    obj4.speed = Mathf.Abs(obj4.speed);
                    obj4.autoStart = true;

                    levelObjects.Add(obj4.transform);
                }
            }
        }
    }

    void CreateObj(int x, int y, ObjectController obj, Vector3 rot = new Vector3(), int z = 0)
    {
        ObjectController o = Instantiate(obj, this.transform);
        o.transform.position = new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, z);
        o.transform.eulerAngles = rot;
        levelObjects.Add(o.transform);
    }
    void CreateJumper(int x, int y, Jumper obj, Vector3 rot = new Vector3(), int z = 0)
    {
        Jumper jump = Instantiate(obj, this.transform);
        jump.index = jump.gameObject.GetInstanceID();
        jump.transform.position = new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, z);
        jump.transform.eulerAngles = rot;
        levelObjects.Add(jump.transform);
    }

    void CreateCoin(int x, int y, int ci)
    {
        bool active = true;

        if (dm.lvlsCoins.Count >= curLvl + 1)
        {
            for (int i = 0; i < dm.lvlsCoins[curLvl].Count; i++)
            {
                if (dm.lvlsCoins[curLvl][i] == ci)
                {
                    active = false;
                    break;
                }
            }
        }

        if (active)
        {
            Coin coin = Instantiate(maps.coin, this.transform);
            coin.coinIndex = ci;
            coin.transform.position = new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, 0);
            coin.SetRot(20 * x + 10 * -y);
            levelObjects.Add(coin.transform);
            coinsOnLevel.Add(coin);
        }
    }

    void CreateExit(int x, int y)
    {
        levelFinish = Instantiate(maps.exit, this.transform);
        levelFinish.transform.position = new Vector3(x * GameScale - mapWidth / 2, -y * GameScale + mapHeight, 0);

        float height = 2.0f * -Camera.main.transform.position.z * Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float width = height * Camera.main.aspect;

        levelFinish.transform.localScale = new Vector3(width / levelFinish.sprite.bounds.size.y, width / levelFinish.sprite.bounds.size.y, 1);
    }
}
