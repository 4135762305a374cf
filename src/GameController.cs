/*
 * Runs one play session: it builds the player's gun and two wrap-around copies, turns touches into
 * recoil shots, and streams pooled walls, front pieces and, in Endless, random sections of pickups
 * and hazards above and below the gun as it climbs. Start chooses the mode from dm.playLvl and
 * computes the camera frustum values before Vars and MakeWalls, because both depend on maxOffsetX
 * and gType. FixedUpdate scores height, adds or recycles walls and caps sideways speed before the
 * camera follows; Update reads touches and keeps the copies aligned. The public Pick, AddBullets,
 * GameOver and NextLvl methods are reached through the static instance, and events from the
 * continue and complete panels lead to Revive, a restart of scene 2 or a return to scene 1.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour
{
    // - - Scripts
    private DataManager dm;
    private AudioController ac;
    private GlobalSplash gs;
    /// <summary>
    /// Awake assigns this only while it compares equal to null; Unity's overloaded equality makes a
    /// destroyed controller from an earlier scene load compare as null, so a reloaded scene's
    /// controller takes it over.
    /// </summary>
    public static GameController instance = null;

    // - - Settings
    [Header("Settings")]
    [SerializeField]
    private Sections sections;
    [SerializeField]
    private Guns guns;
    [SerializeField]
    private Rooms rooms;
    [SerializeField]
    private LevelGenerator lg;
    [SerializeField]
    private ContinueController cc;
    [SerializeField]
    private CompleteController ctc;
    /// <summary>
    /// ShakeCamera moves the camera by minus the shot vector times this value and then tweens it
    /// back; with 0.2 and a unit vector, the camera jumps 0.2 units opposite to the shot.
    /// </summary>
    [SerializeField]
    private float cameraShakeCoeff = 0.2f;
    /// <summary>
    /// When false, Start skips MakeWalls, so no pools are filled and maxHeight and minHeight stay
    /// at zero.
    /// </summary>
    [SerializeField]
    private bool makeWalls = true;

    // - - GameState and GameType
    [Space(10)]
    [Header("Game")]
    public GameState gState;
    public GameType gType;
    [SerializeField]
    private Transform cameraTR;

    /// <summary>
    /// Camera distance from the play plane; it is used both for the camera's z and for the frustum
    /// height.
    /// </summary>
    private float cameraOffsetZ;
    private int fallGameOver = 0;
    // - - Objects:
    [Space(10)]
    [Header("Objects")]
    [SerializeField]
    private GameObject[] bolids;
    /// <summary>
    /// Each entry holds the globalGameTime of that bolid's last use; MakeBolid treats a slot as
    /// free again 0.3 s later. The shell, bullet FX and coin FX time arrays follow the same
    /// pattern, with 1.0 s for shells.
    /// </summary>
    private float[] bolidsTime;
    private int bolidsCount;
    [SerializeField]
    private GameObject[] shells;
    private float[] shellsTime;
    private int shellsCount;
    [SerializeField]
    private GameObject starFX;
    [SerializeField]
    private GameObject[] bulletsFX;
    private float[] bulletsFXTime;
    private int bulletsFXCount;
    [SerializeField]
    private GameObject[] coinsFX;
    private float[] coinsFXTime;
    private int coinsFXCount;
    [SerializeField]
    private GameObject confettiFX;
    [SerializeField]
    private Transform recordLine;
    [SerializeField]
    private Transform recordLineNode;

    /// <summary>
    /// The InUse lists stay ordered from bottom to top, because adds append and removes always take
    /// index 0; the InWait lists are unordered and a random entry is drawn from them.
    /// </summary>
    private List<Transform> frontsInUse = new List<Transform>();
    private List<Transform> frontsInWait = new List<Transform>();
    private List<Transform> wallsInUse = new List<Transform>();
    private List<Transform> wallsInWait = new List<Transform>();
    /// <summary>
    /// Indexed by section type minus one; each inner list holds one Section per layout of that
    /// type, and a layout that is in use is absent from it.
    /// </summary>
    private List<List<Section>> sectionsInWait = new List<List<Section>>();
    private List<Section> sectionsInUse = new List<Section>();
    /// <summary>
    /// Each pooled object has a busy flag, and the Place methods take the first one that is not
    /// busy; when a pool is exhausted, the object is silently not placed.
    /// </summary>
    private List<Coin> coinsObj = new List<Coin>();
    private List<Bullet> bulletsObj = new List<Bullet>();
    private List<Star> starsObj = new List<Star>();
    private List<Mover> movers2Obj = new List<Mover>();
    private List<Mover> movers3Obj = new List<Mover>();
    private List<Mover> movers4Obj = new List<Mover>();
    private List<Rotator> rotators2Obj = new List<Rotator>();
    private List<Rotator> rotators3Obj = new List<Rotator>();
    private List<Rotator> rotators4Obj = new List<Rotator>();
    private List<Rotator> rotatorsTwo2Obj = new List<Rotator>();
    private List<Rotator> rotatorsTwo3Obj = new List<Rotator>();
    private List<Rotator> rotatorsTwo4Obj = new List<Rotator>();
    private List<Jumper> jumpersObj = new List<Jumper>();
    private List<Flipper> flipersObj = new List<Flipper>();
    private List<Balk> balksObj = new List<Balk>();

    // - - Debug
    [Space(10)]
    [Header("Debug")]
    [SerializeField]
    private Guns.GunType gunType;
    [SerializeField]
    private bool showVectors;
    [SerializeField]
    private bool unlimitBullets;
    [SerializeField]
    private ScreenShotScript screenShot;
    [SerializeField]
    private Transform proj;
    [SerializeField]
    private Material projMat;
    /// <summary>
    /// Sums scaled deltaTime in Update; every cooldown and debounce in this class compares against
    /// it rather than against Unity's clock.
    /// </summary>
    private float globalGameTime;
    [SerializeField]
    private GameObject gilza;
    [SerializeField]
    private SpriteRenderer sprTest;
    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float timeD = 1;
    /// <summary>
    /// Update copies timeD into Time.timeScale only when it differs from this cached value, so the
    /// inspector slider changes the time scale without writing it every frame.
    /// </summary>
    private float appliedTimeD = 1;

    private Gun mGun;
    private UIGameController gUI;
    /// <summary>
    /// Half the visible width at the gun's plane; the gun wraps at plus or minus this value and its
    /// copies sit twice this distance away.
    /// </summary>
    public float maxOffsetX;
    /// <summary>
    /// Highest gun height as a float, raised only when its integer part grows; it is displayed
    /// minus 2 because the gun starts at y = 2.
    /// </summary>
    private float gameScore;
    private int bullets;
    private int coins;
    private int stars;
    private Transform cameraMainTR;
    private Vector3 newCameraPos = Vector3.zero;
    private Vector3 shootVec = Vector3.zero;
    private float frustumHeight;
    /// <summary>
    /// wallsMax is the y where the next wall goes and wallsMin is the bottom of the oldest wall;
    /// each wall spans wallScale * 3.
    /// </summary>
    private float wallsMax;
    private float wallsMin;
    private int maxHeight;
    private int minHeight;
    /// <summary>
    /// Counts the walls added, starting at -3; AddOneSection matches it against the from/to bands
    /// of sectionSettings.
    /// </summary>
    private int curWallIndex;
    /// <summary>
    /// Top y of the last placed section; no new section is chosen until wallsMax reaches it, so
    /// sections never overlap.
    /// </summary>
    private float sectionsMax;
    private Vector3 gunVelocity = Vector3.zero;
    /// <summary>
    /// curBulletIndex counts AddOneSection calls; once it reaches the chosen setting's bulletRow
    /// (kept in bulletIndex), that section's bullet positions receive pickups and the count
    /// restarts.
    /// </summary>
    private int bulletIndex;
    private int curBulletIndex;
    private Transform mGunTR;
    private Gun mGunCopyL;
    private Gun mGunCopyR;
    private Transform mGunCopyLTR;
    private Transform mGunCopyRTR;
    private Vector3 copyGunCopyRPos = Vector3.zero;
    private Vector3 copyGunCopyLPos = Vector3.zero;
    /// <summary>
    /// Time of the last accepted jumper hit, used for a 0.1 s debounce in PickJump.
    /// </summary>
    private float jumpTouchTime;
    private float shootPosY;
    private Vector3[] shellPath = new Vector3[3];
    private Vector3 shellRot = Vector3.zero;
    /// <summary>
    /// jumperIndex is the index of the last jumper hit and jumperIndexCount how many repeat hits on
    /// that same index followed.
    /// </summary>
    private int jumperIndex;
    private int jumperIndexCount;
    /// <summary>
    /// Time of the last touch-driven shot; a held touch fires again once shootSpeed seconds have
    /// passed since it.
    /// </summary>
    private float touchTime = -100;
    /// <summary>
    /// cameraPosY is the camera's target height and maxCameraPosY the height it last reached while
    /// climbing.
    /// </summary>
    private float cameraPosY;
    private float maxCameraPosY;
    [SerializeField]
    private GameObject stonePrefab;
    [SerializeField]
    private GiraNotif giraNotif;
    /// <summary>
    /// Keeps the stone loop alive; set on a life's first shot and cleared in GameOver.
    /// </summary>
    private bool stoneActive;
    private Coroutine stoneThrower;
    private Jumper tempJumper;
    /// <summary>
    /// The first shot of each life removes the tutorial and starts stones; GameOver clears this, so
    /// the first shot after Revive starts a new StoneThrowerCoroutine.
    /// </summary>
    private bool firstTap = false;

    private void Awake()
    {
        // Make GameController static casting
        if (instance == null)
        {
            instance = this;
        }
        // Set game framerate
        Application.targetFrameRate = 60;

        // Taken in Awake so JustClose runs before any Start, which later calls OpenSplash on the
        // same reference; it needs GlobalSplash.instance to be assigned before this Awake.
        gs = GlobalSplash.instance;
        gs.JustClose();
    }

    /// <summary>
    /// Order matters here: CreateGun must run before mGun's bullets are read, frustumHeight and
    /// maxOffsetX must be set before Vars places the record line, and gType must be set before Vars
    /// and MakeWalls branch on it.
    /// </summary>
    private void Start()
    {
        dm = DataManager.instance;

        cameraMainTR = Camera.main.transform;

        gUI = UIGameController.instance;
        ac = AudioController.instance;

        gs.OpenSplash();
        CreateGun();

        ac.MusicToGame();

        // Game type
        if (dm.playLvl)
            gType = GameType.Levels;
        else
            gType = GameType.Endless;

        // Camera vars + offset
        cameraOffsetZ    = sections.cameraOffsetZ;
        // Height visible at the play plane: with cameraOffsetZ 10 and a 60 degree field of view
        // this is 2 * 10 * tan(30°) ≈ 11.55, and with a 0.5625 aspect maxOffsetX ≈ 3.25.
        frustumHeight    = 2.0f * cameraOffsetZ * Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
        maxOffsetX       = frustumHeight * Camera.main.aspect / 2f;

        // Set bullets etc..
        bullets      = mGun.bulletsMax;
        // The label reads current/max, for example "8/8".
        gUI.UpdateBulletsLabel(bullets + "/" + mGun.bulletsMax);
        mGunTR       = mGun.transform;

        gUI.UpdateCoinsLabel(dm.curCoins + coins);

        newCameraPos.z = -cameraOffsetZ;

        // Setup objects
        Vars();

        if (gType == GameType.Endless)
        {

        }
        else if (gType == GameType.Levels)
        {
            // In Levels the level objects come from lg, and the confetti is placed at the height
            // of the finish line, at x -5.4.
            lg.GenerateLvl(dm.curLvl);
            confettiFX.transform.position = new Vector3(-5.4f, lg.levelFinish.transform.position.y, 0);
        }

        // True selects the Endless layout of the UI.
        gUI.UpdateUI(gType == GameType.Endless ? true : false);

        // GAME START
        if (makeWalls)
            MakeWalls();
        if (showVectors)
            ShowGunVectors();

        // Check dm on tutorial actions
        if (dm.showTutor)
            gState = GameState.Wait;
        else
            gState = GameState.Playing;
        gUI.RunUI(dm.showTutor);
    }

    public void EndTutor()
    {
        // Clearing the flag lets the next session start directly in Playing.
        dm.showTutor = false;
        gState = GameState.Playing;
    }

    // A tutorial tap shoots as a touch does.
    public void TutorShoot()
    {
        Shoot();
        touchTime = globalGameTime;
    }

    // The player's gun, whose body the tutorial watches.
    public Gun PlayerGun
    {
        get { return mGun; }
    }

    private void OnEnable()
    {
        // These are static events, which keep references to their handlers, so OnDisable removes
        // the same five handlers to stop a destroyed controller from being called after the scene
        // changes.
        ContinueController.ContinueClosed += CloseGameToStart;
        ContinueController.ContinueRevive += Revive;
        ContinueController.ContinueRestart += RestartGame;
        CompleteController.CompleteToHome += CloseGame;
        CompleteController.CompleteRestart += RestartGame;
    }

    private void OnDisable()
    {
        ac.StoreMusicTime();
        ContinueController.ContinueRestart -= RestartGame;
        ContinueController.ContinueClosed -= CloseGameToStart;
        ContinueController.ContinueRevive -= Revive;
        CompleteController.CompleteToHome -= CloseGame;
        CompleteController.CompleteRestart -= RestartGame;
    }

    /// <summary>
    /// Runs when the continue panel is closed: it logs whether ammo was left, banks the session's
    /// coins and, in Endless, stores the score. For example, gameScore 57.3 gives curScore 55; if
    /// bestScore was 50, 55 becomes the best and curBestScore is set.
    /// </summary>
    private void CloseGameToStart()
    {
        dm.LogEventWithParams(LogKeys.GameOver, bullets > 0 ? "PATRONS" : "NoPATRONS");

        dm.curCoins += coins;

        if (gType == GameType.Endless)
        {
            dm.curScore = (int)gameScore - 2;

            if (dm.curScore > dm.bestScore)
            {
                dm.UpdateBestScore(dm.curScore);
                dm.curBestScore = true;
                dm.UpdateScores();
            }
        }
        else
            dm.curScore = 0;

        ac.PlayLvlDefeat();
        CloseGame();
    }

    private void RestartGame()
    {
        StartCoroutine(Restart());
    }

    private void CloseGame()
    {
        StartCoroutine(ToStart());
    }

    /// <summary>
    /// The fresh time arrays hold zeros, so every pooled effect counts as free once globalGameTime
    /// reaches the cooldown; before that, the Make methods fall back to slot 0.
    /// </summary>
    private void Vars()
    {
        bolidsCount     = bolids.Length;
        bolidsTime      = new float[bolidsCount];
        for (int i = 0; i < bolidsCount; i++)
            bolidsTime[i]   = 0;

        shellsCount     = shells.Length;
        shellsTime      = new float[shellsCount];
        for (int i = 0; i < shellsCount; i++)
            shellsTime[i]   = 0;

        bulletsFXCount  = bulletsFX.Length;
        bulletsFXTime   = new float[bulletsFXCount];
        for (int i = 0; i < bulletsFXCount; i++)
            bulletsFXTime[i]       = 0;

        coinsFXCount    = coinsFX.Length;
        coinsFXTime     = new float[coinsFXCount];
        for (int i = 0; i < coinsFXCount; i++)
            coinsFXTime[i]         = 0;

        // The record line is shown only in Endless and only when bestScore exceeds 2; it is placed
        // at y = dm.bestScore, with its node 1 unit in from the left edge.
        if (gType == GameType.Endless && dm.bestScore > 2)
        {
            recordLine.position = new Vector3(0, dm.bestScore, 0.3f);
            recordLineNode.position = new Vector3(-maxOffsetX + 1.0f, dm.bestScore, 0.3f);
        }

        // Copies the settings value into the session field before the arena is chosen.
        fallGameOver = sections.fallGameOver;
        dm.curBestScore = false;

        ChooseArenaSetup();
    }

    /// <summary>
    /// Выбераем сцену и делаем её более (менее) рандомной
    /// </summary>
    private void ChooseArenaSetup()
    {
        // rnd is 0-based, while dm.curArenaIndex stores a 1-based arena. Trace: stored index 2,
        // curArenaTheSame true, rnd 2 → the table gives rnd 4 → curArenaTheSame becomes false →
        // the index becomes 5 and ColorPreset5 runs.
        int rnd = Random.Range(0, rooms.sceneSetups);

        if (dm.curArenaTheSame && dm.curArenaIndex == rnd)
        {
            if (dm.curArenaIndex == 1)
                rnd = 3;
            else if (dm.curArenaIndex == 2)
                rnd = 4;
            else if (dm.curArenaIndex == 3)
                rnd = 2;
            else if (dm.curArenaIndex == 4)
                rnd = 1;
            else if (dm.curArenaIndex == 5)
                rnd = 3;
        }

        if (dm.curArenaIndex == rnd)
            dm.curArenaTheSame = true;
        else
            dm.curArenaTheSame = false;

        // A stored index of 0 always yields arena 1; otherwise the arena is rnd + 1.
        if (dm.curArenaIndex == 0)
            dm.curArenaIndex = 1;
        else
            dm.curArenaIndex = rnd + 1;

        // Only the values 1 to 5 apply a colour preset; any other index leaves the room colours
        // unchanged.
        if (dm.curArenaIndex == 1)
            rooms.ColorPreset1();
        else if (dm.curArenaIndex == 2)
            rooms.ColorPreset2();
        else if (dm.curArenaIndex == 3)
            rooms.ColorPreset3();
        else if (dm.curArenaIndex == 4)
            rooms.ColorPreset4();
        else if (dm.curArenaIndex == 5)
            rooms.ColorPreset5();
    }

    /// <summary>
    /// Builds the gun from the guns table entry at index gunType - 1, so enum value 1 maps to
    /// guns[0]. When the inspector leaves gunType undefined, dm.curSkin + 1 is used, so skin 0
    /// selects the first entry.
    /// </summary>
    private void CreateGun()
    {
        // For test
        if (gunType == Guns.GunType.Undefined)
            gunType = (Guns.GunType)(dm.curSkin + 1);

        int gunIndex = (int)gunType - 1;

        mGun = Instantiate(guns.guns[gunIndex].gun);
        mGun.bulletsMax = guns.guns[gunIndex].bullets;
        mGun.shootForce = guns.guns[gunIndex].shootForce;
        mGun.shotProps  = guns.guns[gunIndex].shotVector;
        mGun.shootSpeed = guns.guns[gunIndex].shootSpeed;
        // Spawns at height 2, rotated -90 degrees on z, which is why displayed scores subtract 2.
        mGun.transform.position = new Vector3(0, 2, 0);
        mGun.transform.eulerAngles = new Vector3(0, 0, -90);

        // Fills the first six bolids slots with this gun's bolid, so the bolids array needs at
        // least six entries; Vars later counts the array's full length.
        for (int i = 0; i < 6; i++)
        {
            bolids[i] = Instantiate(guns.guns[gunIndex].bolid);
        }

        // The copies are instantiated after the stats are set, so they carry the same values;
        // MakeAsCopy is then called on each.
        mGunCopyL = Instantiate(mGun);
        mGunCopyL.MakeAsCopy();
        mGunCopyLTR = mGunCopyL.transform;

        mGunCopyR = Instantiate(mGun);
        mGunCopyR.MakeAsCopy();
        mGunCopyRTR = mGunCopyR.transform;

        // Gives the projection material this gun's shadow texture.
        projMat.SetTexture("_ShadowTex", guns.guns[gunIndex].shadow);
    }

    /// <summary>
    /// Lowers wallsMin and wallsMax by three wall heights to match curWallIndex -3, then stacks
    /// five walls. With wallScale 2 the walls go to y -18, -12, -6, 0 and 6, leaving wallsMax at
    /// 12, wallsMin at -18 and curWallIndex at 2.
    /// </summary>
    private void MakeWalls()
    {
        // Setup all sizes and prefabs
        maxHeight   = sections.maxHeight;
        minHeight   = sections.minHeight;

        wallsMax    -= sections.wallScale * 3 * 3;
        wallsMin    -= sections.wallScale * 3 * 3;

        curWallIndex = - 3;

        for (int i = 0; i < sections.walls.Length; i++)
        {
            for (int k = 0; k < 5; k++)
            {
                // Five hidden instances per wall prefab, parented here and turned 180 degrees on
                // y.
                GameObject newWall = Instantiate(sections.walls[i], transform);
                newWall.transform.position      = Vector3.zero;
                newWall.transform.eulerAngles   = new Vector3(0, 180, 0);
                newWall.SetActive(false);
                wallsInWait.Add(newWall.transform);
            }
        }
        for (int i = 0; i < sections.fronts.prefabs.Length; i++)
        {
            for (int k = 0; k < 5; k++)
            {
                GameObject newFront = Instantiate(sections.fronts.prefabs[i], transform);
                newFront.transform.position = Vector3.zero;
                newFront.transform.eulerAngles = new Vector3(0, 180, 0);
                newFront.SetActive(false);
                frontsInWait.Add(newFront.transform);
            }
        }

        // Pool sizes cap how many objects of each kind can be active across all sections in use at
        // once.
        if (gType == GameType.Endless)
        {
            for (int sType = 0; sType < sections.AllSections.Length; sType++)
            {
                sectionsInWait.Add(new List<Section>());

                for (int i = 0; i < sections.AllSections[sType].sectionsType.Length; i++)
                {
                    for (int k = 0; k < 1; k++)
                    {
                        // One Section is built per layout; the inner loop runs exactly once.
                        sectionsInWait[sType].Add(new Section(sections.AllSections[sType].sectionsType[i]));
                    }
                }
            }

            for (int i = 0; i < 80; i++)
                coinsObj.Add((Coin)CreateNewObject(lg.maps.coin));

            for (int i = 0; i < 10; i++)
                bulletsObj.Add((Bullet)CreateNewObject(lg.maps.bullet));

            for (int i = 0; i < 5; i++)
                movers2Obj.Add((Mover)CreateNewObject(lg.maps.mover_2));

            for (int i = 0; i < 5; i++)
                movers3Obj.Add((Mover)CreateNewObject(lg.maps.mover_3));

            for (int i = 0; i < 5; i++)
                movers4Obj.Add((Mover)CreateNewObject(lg.maps.mover_4));

            for (int i = 0; i < 3; i++)
                rotators2Obj.Add((Rotator)CreateNewObject(lg.maps.rotator_2));

            for (int i = 0; i < 3; i++)
                rotators3Obj.Add((Rotator)CreateNewObject(lg.maps.rotator_3));

            for (int i = 0; i < 3; i++)
                rotators4Obj.Add((Rotator)CreateNewObject(lg.maps.rotator_4));

            for (int i = 0; i < 3; i++)
                rotatorsTwo2Obj.Add((Rotator)CreateNewObject(lg.maps.rotator2_2));

            for (int i = 0; i < 3; i++)
                rotatorsTwo3Obj.Add((Rotator)CreateNewObject(lg.maps.rotator2_3));

            for (int i = 0; i < 3; i++)
                rotatorsTwo4Obj.Add((Rotator)CreateNewObject(lg.maps.rotator2_4));

            for (int i = 0; i < 20; i++)
                jumpersObj.Add((Jumper)CreateNewObject(lg.maps.jumper));

            for (int i = 0; i < 8; i++)
                flipersObj.Add((Flipper)CreateNewObject(lg.maps.fliper));

            for (int i = 0; i < 10; i++)
                balksObj.Add((Balk)CreateNewObject(lg.maps.balk));

            // Test sectionSettings
            for (int i = 0; i < sections.sectionSettings.Length; i++)
            {
                if (sections.sectionSettings[i].sectionsArray.Length != sections.sectionSettings[i].percentsArray.Length)
                    Debug.LogError("*** Section count trouble ***");

                for (int k = 0; k < sections.sectionSettings[i].sectionsArray.Length; k++)
                {
                    if (sections.sectionSettings[i].sectionsArray[k] > sections.AllSections.Length)
                        Debug.LogError("*** Section count trouble ***");
                }
            }
        }

        for (int i = 0; i < 5; i++)
            AddOneWall();
    }

    /// <summary>
    /// Every pooled object starts as a hidden child at the origin, turned 180 degrees on y like the
    /// walls.
    /// </summary>
    private ObjectController CreateNewObject(ObjectController prefab)
    {
        ObjectController newObj = Instantiate(prefab, transform);
        newObj.transform.position = Vector3.zero;
        newObj.transform.eulerAngles = new Vector3(0, 180, 0);
        newObj.gameObject.SetActive(false);
        return newObj;
    }

    /// <summary>
    /// Draws a random pooled wall, mirrors it on x half the time by using a negative scale, and
    /// places it at wallsMax. The section and the level-object window both use wallsMax before this
    /// wall's height is added, so a section's base is the bottom of the new wall.
    /// </summary>
    private void AddOneWall()
    {
        int rnd = Random.Range(0, wallsInWait.Count);

        wallsInWait[rnd].localScale     = new Vector3(Random.Range(0 , 2) == 1 ? sections.wallScale : -sections.wallScale, sections.wallScale, sections.wallScale);
        wallsInWait[rnd].position       = new Vector3(0, wallsMax, sections.wallOffsetZ);

        wallsInWait[rnd].gameObject.SetActive(true);
        wallsInUse.Add(wallsInWait[rnd]);
        wallsInWait.RemoveAt(rnd);

        if (gType == GameType.Endless)
            AddOneSection();
        else
        {
            // Check lvlObjects positions
            for (int i = 0; i < lg.levelObjects.Count; i++)
            {
                // In Levels, only objects between wallsMin and the current wallsMax are active;
                // objects above stay hidden until a later wall raises wallsMax.
                if (wallsMin <= lg.levelObjects[i].position.y && lg.levelObjects[i].position.y <= wallsMax)
                    lg.levelObjects[i].gameObject.SetActive(true);
                else
                    lg.levelObjects[i].gameObject.SetActive(false);
            }
        }
        AddOneFront();

        wallsMax += sections.wallScale * 3;
        curWallIndex ++;
    }

    /// <summary>
    /// Recycles the oldest wall. The section and front removals run before wallsMin is raised, so
    /// they compare against the old bottom.
    /// </summary>
    private void RemoveOneWall()
    {
        wallsInUse[0].gameObject.SetActive(false);
        wallsInUse[0].position = Vector3.zero;
        wallsInWait.Add(wallsInUse[0]);
        wallsInUse.RemoveAt(0);

        if (gType == GameType.Endless)
            RemoveOneSection();

        RemoveOneFront();

        wallsMin += sections.wallScale * 3;
    }

    /// <summary>
    /// Takes the first sectionSettings band with from ≤ curWallIndex ≤ to; the last band also
    /// accepts any index above its to, so it repeats forever. With bands [0–4] and [5–9], index 12
    /// picks the second band, and index -3 matches none and returns.
    /// </summary>
    private void AddOneSection()
    {
        int curIndex = curWallIndex;
        int index = -1;
        int curSectionType = 0;

        for (int i = 0; i < sections.sectionSettings.Length; i++)
        {
            // For current section
            if (curIndex >= sections.sectionSettings[i].from)
            {
                if (curIndex <= sections.sectionSettings[i].to || (curIndex > sections.sectionSettings[i].to && i >= sections.sectionSettings.Length - 1))
                {
                    index = i;
                    break;
                }
            }
        }

        if (index < 0)
            return;

        // Rolls 1 to 100 and takes the first percents entry that is at least the roll, so the
        // values act as cumulative thresholds: [60, 100] gives the first type 60% and the second
        // 40%. Nothing is chosen while wallsMax is below sectionsMax.
        int rndSection = UnityEngine.Random.Range(1, 101);
        bool changeSection = false;

        for (int i = 0; i < sections.sectionSettings[index].percentsArray.Length; i++)
        {
            if (rndSection <= sections.sectionSettings[index].percentsArray[i] && wallsMax >= sectionsMax)
            {
                curSectionType = sections.sectionSettings[index].sectionsArray[i];
                changeSection = true;
                break;
            }
        }

        // Generate linear bullets
        curBulletIndex ++;

        // Section types are 1-based; when every layout of the chosen type is already in use, this
        // wall gets no section.
        if (changeSection && sectionsInWait[curSectionType - 1].Count > 0)
        {
            bulletIndex = sections.sectionSettings[index].bulletRow;

            int rnd = UnityEngine.Random.Range(0, sectionsInWait[curSectionType - 1].Count);

            // posY stores the section's top as an int; RemoveOneSection frees the section once
            // wallsMin reaches it.
            sectionsMax                                 = wallsMax + sectionsInWait[curSectionType - 1][rnd].sectionHeight;
            sectionsInWait[curSectionType - 1][rnd].posY   = (int)sectionsMax;

            // Place coins etc..
            for (int i = 0; i < sectionsInWait[curSectionType - 1][rnd].sectionObjects.Count; i++)
            {
                // Each entry is an object array: element 1 is the type code, 2 the position
                // relative to the section base, 3 the rotation, and 4 to 6 the extras read by
                // movers and rotators; the Place methods add wallsMax to the y.
                int type        = (int)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.index];
                Vector3 pos     = (Vector3)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.posXYZ];
                Vector3 rot     = (Vector3)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.rotation];
                if (type == ObjectIndex.coin)
                    PlaceCoinInSection(pos, rot, sectionsInWait[curSectionType - 1][rnd]);
                else if (type == ObjectIndex.balk)
                    PlaceBalkInSection(pos, sectionsInWait[curSectionType - 1][rnd]);
                else if (type == ObjectIndex.jumper)
                    PlaceJumperInSection(pos, rot, sectionsInWait[curSectionType - 1][rnd]);
                else if (type == ObjectIndex.fliper)
                    PlaceFliperInSection(pos, sectionsInWait[curSectionType - 1][rnd]);
                else if (type == ObjectIndex.mover_2)
                {
                    // Elements 4, 6 and 5 are read in that order and passed positionally.
                    float extraSpeed    = (float)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.speed];
                    float extraRange    = (float)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.range];
                    float extraSleep    = (float)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.sleep];
                    PlaceMoverInSection(movers2Obj, pos, rot, extraSpeed, extraRange, extraSleep, sectionsInWait[curSectionType - 1][rnd]);
                }
                else if (type == ObjectIndex.mover_3)
                {
                    float extraSpeed    = (float)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.speed];
                    float extraRange    = (float)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.range];
                    float extraSleep    = (float)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.sleep];
                    PlaceMoverInSection(movers3Obj, pos, rot, extraSpeed, extraRange, extraSleep, sectionsInWait[curSectionType - 1][rnd]);
                }
                else if (type == ObjectIndex.mover_4)
                {
                    float extraSpeed    = (float)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.speed];
                    float extraRange    = (float)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.range];
                    float extraSleep    = (float)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.sleep];
                    PlaceMoverInSection(movers4Obj, pos, rot, extraSpeed, extraRange, extraSleep, sectionsInWait[curSectionType - 1][rnd]);
                }
                else if (type == ObjectIndex.rotator_2)
                {
                    float extraSpeed = (float)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.speed];
                    PlaceRotatorInSection(rotators2Obj, pos, extraSpeed, sectionsInWait[curSectionType - 1][rnd]);
                }
                else if (type == ObjectIndex.rotator_3)
                {
                    float extraSpeed = (float)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.speed];
                    PlaceRotatorInSection(rotators3Obj, pos, extraSpeed, sectionsInWait[curSectionType - 1][rnd]);
                }
                else if (type == ObjectIndex.rotator_4)
                {
                    float extraSpeed = (float)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.speed];
                    PlaceRotatorInSection(rotators4Obj, pos, extraSpeed, sectionsInWait[curSectionType - 1][rnd]);
                }
                else if (type == ObjectIndex.rotator2_2)
                {
                    float extraSpeed = (float)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.speed];
                    PlaceRotatorInSection(rotatorsTwo2Obj, pos, extraSpeed, sectionsInWait[curSectionType - 1][rnd]);
                }
                else if (type == ObjectIndex.rotator2_3)
                {
                    float extraSpeed = (float)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.speed];
                    PlaceRotatorInSection(rotatorsTwo3Obj, pos, extraSpeed, sectionsInWait[curSectionType - 1][rnd]);
                }
                else if (type == ObjectIndex.rotator2_4)
                {
                    float extraSpeed = (float)sectionsInWait[curSectionType - 1][rnd].sectionObjects[i][ObjectKey.speed];
                    PlaceRotatorInSection(rotatorsTwo4Obj, pos, extraSpeed, sectionsInWait[curSectionType - 1][rnd]);
                }
            }

            if (curBulletIndex >= bulletIndex)
            {
                curBulletIndex = 0;

                for (int i = 0; i < sectionsInWait[curSectionType - 1][rnd].bulletPos.Count; i++)
                {
                    for (int k = 0; k < bulletsObj.Count; k++)
                    {
                        if (!bulletsObj[k].busy)
                        {
                            // curBulletPos is a per-section scratch vector: x is taken from the
                            // layout, and y is offset from the section base.
                            sectionsInWait[curSectionType - 1][rnd].curBulletPos.x = sectionsInWait[curSectionType - 1][rnd].bulletPos[i].x;
                            sectionsInWait[curSectionType - 1][rnd].curBulletPos.y = wallsMax + sectionsInWait[curSectionType - 1][rnd].bulletPos[i].y;
                            bulletsObj[k].objTR.position = sectionsInWait[curSectionType - 1][rnd].curBulletPos;
                            bulletsObj[k].gameObject.SetActive(true);
                            bulletsObj[k].busy = true;
                            sectionsInWait[curSectionType - 1][rnd].activeObjects.Add(bulletsObj[k]);
                            break;
                        }
                    }
                }
            }

            // Move from wait to used
            sectionsInUse.Add(sectionsInWait[curSectionType - 1][rnd]);
            sectionsInWait[curSectionType - 1].RemoveAt(rnd);
        }
    }

    /// <summary>
    /// Frees at most the oldest section per call, and only once the bottom of the wall stack has
    /// passed that section's top.
    /// </summary>
    private void RemoveOneSection()
    {
        if (sectionsInUse.Count <= 0)
            return;

        if (wallsMin < sectionsInUse[0].posY)
            return;

        // Disactivate all and get back to wait
        sectionsInUse[0].DisactivateSection();
        // Returns the section to its type's wait list, using its 1-based sectionIndex.
        sectionsInWait[sectionsInUse[0].sectionIndex - 1].Add(sectionsInUse[0]);

        sectionsInUse.RemoveAt(0);
    }

    /// <summary>
    /// Converts the position to world height and arms the first free mover; the last Setup argument
    /// is 1 for a positive speed and -1 otherwise, including zero.
    /// </summary>
    private void PlaceMoverInSection(List<Mover> array, Vector3 pos, Vector3 rot, float speed, float range, float sleep, Section curSection)
    {
        pos.y += wallsMax;

        for (int i = 0; i < array.Count; i++)
        {
            if (!array[i].busy)
            {
                array[i].objTR.position     = pos;
                array[i].objTR.eulerAngles  = rot;
                array[i].busy               = true;
                array[i].gameObject.SetActive(true);
                array[i].Setup(speed, sleep, range, speed > 0 ? 1 : -1);
                curSection.activeObjects.Add(array[i]);
                break;
            }
        }
    }
    /// <summary>
    /// Rotators only get a world position and a speed; their rotation is left as pooled.
    /// </summary>
    private void PlaceRotatorInSection(List<Rotator> array, Vector3 pos, float speed, Section curSection)
    {
        pos.y += wallsMax;
        for (int i = 0; i < array.Count; i++)
        {
            if (!array[i].busy)
            {
                array[i].objTR.position     = pos;
                array[i].speed              = speed;
                array[i].busy               = true;
                array[i].gameObject.SetActive(true);
                curSection.activeObjects.Add(array[i]);
                break;
            }
        }
    }
    private void PlaceCoinInSection(Vector3 pos, Vector3 rot, Section curSection)
    {
        pos.y += wallsMax;

        // Get free coin
        for (int i = 0; i < coinsObj.Count; i++)
        {
            if (!coinsObj[i].busy)
            {
                coinsObj[i].objTR.position  = pos;
                // Only the y of the layout rotation is passed to the coin.
                coinsObj[i].SetRot(rot.y);
                coinsObj[i].gameObject.SetActive(true);
                coinsObj[i].busy            = true;
                curSection.activeObjects.Add(coinsObj[i]);
                break;
            }
        }
    }
    private void PlaceJumperInSection(Vector3 pos, Vector3 rot, Section curSection)
    {
        pos.y += wallsMax;
        // Get free jumper
        for (int i = 0; i < jumpersObj.Count; i++)
        {
            if (!jumpersObj[i].busy)
            {
                // The index mixes the pool id with the current integer score, so the same pooled
                // jumper placed again at another height counts as a different jumper in PickJump;
                // id 3 at score 40 gives 43.
                jumpersObj[i].index         = jumpersObj[i].id + (int)gameScore;
                jumpersObj[i].objTR.position = pos;
                jumpersObj[i].objTR.eulerAngles = rot;
                jumpersObj[i].gameObject.SetActive(true);
                jumpersObj[i].busy          = true;
                curSection.activeObjects.Add(jumpersObj[i]);
                break;
            }
        }
    }
    private void PlaceBalkInSection(Vector3 pos, Section curSection)
    {
        pos.y += wallsMax;
        // Get free balk
        for (int i = 0; i < balksObj.Count; i++)
        {
            if (!balksObj[i].busy)
            {
                balksObj[i].objTR.position  = pos;
                balksObj[i].gameObject.SetActive(true);
                balksObj[i].busy            = true;
                curSection.activeObjects.Add(balksObj[i]);
                break;
            }
        }
    }
    private void PlaceFliperInSection(Vector3 pos, Section curSection)
    {
        pos.y += wallsMax;
        // Get free flipper
        for (int i = 0; i < flipersObj.Count; i++)
        {
            if (!flipersObj[i].busy)
            {
                flipersObj[i].objTR.position = pos;
                flipersObj[i].gameObject.SetActive(true);
                flipersObj[i].busy = true;
                // ResetObj runs after activation, each time the flipper is reused.
                flipersObj[i].ResetObj();
                curSection.activeObjects.Add(flipersObj[i]);
                break;
            }
        }
    }

    /// <summary>
    /// Places a random front with the chance sections.fronts.percent out of 100, never while
    /// wallsMax is 0 or below. Integer Random.Range excludes its maximum, so the y jitter is -2 to
    /// 1, each angle is -20 to 19, and z is fixed at -5.
    /// </summary>
    private void AddOneFront()
    {
        int rndFront = UnityEngine.Random.Range(1, 101);

        if (rndFront <= sections.fronts.percent && frontsInWait.Count > 0 && wallsMax > 0)
        {
            int rnd = Random.Range(0, frontsInWait.Count);

            frontsInWait[rnd].position      = new Vector3(0, wallsMax + Random.Range(-2, 2), -5);
            frontsInWait[rnd].eulerAngles   = new Vector3(Random.Range(-20, 20), Random.Range(-20, 20), Random.Range(-20, 20));
            frontsInWait[rnd].gameObject.SetActive(true);
            frontsInUse.Add(frontsInWait[rnd]);
            frontsInWait.RemoveAt(rnd);
        }
    }

    /// <summary>
    /// Recycles only the oldest front, once wallsMin has reached its height.
    /// </summary>
    private void RemoveOneFront()
    {
        if (frontsInUse.Count <= 0)
            return;

        if (wallsMin < frontsInUse[0].position.y)
            return;

        frontsInUse[0].gameObject.SetActive(false);
        frontsInUse[0].position = Vector3.zero;
        frontsInWait.Add(frontsInUse[0]);
        frontsInUse.RemoveAt(0);
    }

    private void FixedUpdate()
    {
        // Runs before CorrectCamera, so the camera follows the gun after its speed has been
        // capped.
        CheckGun();
        CorrectCamera();
    }

    private void Update()
    {
        if (appliedTimeD != timeD)
        {
            appliedTimeD   = timeD;
            Time.timeScale  = appliedTimeD;
        }

        // The scaled deltaTime is used, so the timeD slider also slows every cooldown.
        globalGameTime += Time.deltaTime;
        CheckTouches();
        // Runs every frame, so the wrap and the copies stay in step with the rendered gun.
        UpdCopies();
    }

    /// <summary>
    /// While climbing, the camera target is the gun's height and that height is remembered; while
    /// falling, the target is halfway between the gun and the remembered height, so the camera
    /// lags. Peak 20 and gun 14 give 17; if the gun then rises to 18, both become 18. The final
    /// lerp closes half the gap each fixed step.
    /// </summary>
    private void CorrectCamera()
    {
        if (gState == GameState.GameOver)
            return;
        if (cameraPosY < mGunTR.position.y)
        {
            cameraPosY = mGunTR.position.y;
            maxCameraPosY = cameraPosY;
        }
        else
        {
            cameraPosY = mGunTR.position.y;
            cameraPosY += (maxCameraPosY - cameraPosY) / 2;
        }
        newCameraPos.y = cameraPosY;
        cameraTR.position = Vector3.Lerp(cameraTR.position, newCameraPos, 0.5f);
    }

    private void CorrectCameraGameOver()
    {
        cameraTR.LookAt(mGunTR.position);
        newCameraPos.x = cameraTR.eulerAngles.x;
        newCameraPos.y = 0;
        newCameraPos.z = 0;
        cameraTR.eulerAngles = newCameraPos;
    }

    private void ShakeCamera(Vector3 vec)
    {
        // Jumps opposite to the shot and tweens back to rest over 0.1 s.
        cameraMainTR.localPosition = -vec * cameraShakeCoeff;
        cameraMainTR.DOLocalMove(Vector3.zero, 0.1f);
    }

    private void ShakeCameraGameOver()
    {
        // A 2-second shake with strength 1, vibrato 10 and randomness 90, without snapping and
        // with fade-out.
        cameraMainTR.DOShakePosition(2f, 1f, 10, 90, false, true);
    }

    public void GameOver()
    {
        // The state check makes repeat calls, including one after NextLvl, do nothing.
        if (gState == GameState.GameOver)
            return;

        gState = GameState.GameOver;
        ShakeCameraGameOver();
        mGun.rb.isKinematic = true;
        mGun.rb.velocity = Vector3.zero;

        ac.PlayGameOver();

        mGunCopyR.gameObject.SetActive(false);
        mGunCopyL.gameObject.SetActive(false);

        // The screenshot is taken before the gun and its projection are hidden, so the capture
        // shows them.
        TakeScreenShot();
        proj.gameObject.SetActive(false);
        mGun.gameObject.SetActive(false);

        // Continue?
        if (cc.Appear(gType == GameType.Endless ? true : false, coins))
            gUI.CloserAppear(0f);

        stoneActive = false;
        if (stoneThrower != null) StopCoroutine(stoneThrower);
        firstTap = false;
    }

    /// <summary>
    /// Paying with coins adds dm.continueCost to the session coins, and any deficit is taken from
    /// dm.curCoins. For example, coins 30 and a cost of -50 leave -20, so curCoins drops by 20 and
    /// coins becomes 0.
    /// </summary>
    private void Revive(bool forCoins)
    {
        if (forCoins)
        {
            coins += dm.continueCost;

            if (coins < 0)
            {
                dm.curCoins += coins;
                coins = 0;
            }

            gUI.UpdateCoinsLabel(dm.curCoins + coins);
        }

        float oldWallsMin = wallsMin;
        // wallsMin is raised by 100 for a moment so that each RemoveOneSection call frees the
        // oldest section whose top is within that range; seven calls free up to seven sections,
        // then the real bottom is restored.
        wallsMin += 100;

        RemoveOneSection();
        RemoveOneSection();
        RemoveOneSection();
        RemoveOneSection();
        RemoveOneSection();
        RemoveOneSection();
        RemoveOneSection();

        wallsMin = oldWallsMin;

        gUI.CloserDisappear();
        mGun.gameObject.SetActive(true);
        mGunCopyR.gameObject.SetActive(true);
        mGunCopyL.gameObject.SetActive(true);

        gState = GameState.Playing;

        proj.gameObject.SetActive(true);
        mGun.rb.isKinematic = true;
        mGun.rb.velocity    = Vector3.zero;
        mGun.MakeAsNormal();
        // Respawns at x 0 and height gameScore, the best height reached, with a full magazine.
        mGun.transform.position = new Vector3(0, gameScore, 0);
        mGun.transform.eulerAngles = new Vector3(0, 0, -90);
        bullets = mGun.bulletsMax;
        gUI.UpdateBulletsLabel(bullets + "/" + mGun.bulletsMax);

        StartCoroutine(CorrectAfterRevive());
    }

    /// <summary>
    /// Briefly runs the body as non-kinematic and without gravity, then returns it to kinematic
    /// with zero velocity and the start angle; the gun stays frozen until Shoot sets isKinematic to
    /// false.
    /// </summary>
    private IEnumerator CorrectAfterRevive()
    {
        mGun.rb.useGravity      = false;
        mGun.rb.isKinematic     = false;
        yield return new WaitForSeconds(0.01f);
        mGun.rb.useGravity      = true;
        mGun.rb.isKinematic     = true;
        mGun.rb.velocity        = Vector3.zero;
        mGun.transform.eulerAngles = new Vector3(0, 0, -90);
    }

    public void NextLvl()
    {
        if (gState == GameState.GameOver)
            return;

        // Uses the GameOver state so touches, pickups and a later GameOver call are all ignored
        // after the finish.
        gState = GameState.GameOver;
        confettiFX.SetActive(true);
        lg.levelFinish.color = lg.finishColor;
        mGun.MakeAsCopy();

        mGunCopyR.gameObject.SetActive(false);
        mGunCopyL.gameObject.SetActive(false);

        TakeScreenShot();
        proj.gameObject.SetActive(false);

        // Coins are banked here; the progress write waits for UpdServer.
        dm.curCoins += coins;
        dm.curScore = 0;

        StartCoroutine(UpdServer());

        // 1.0 is passed here where GameOver passes 0f.
        gUI.CloserAppear(1.0f);
        ctc.Appear(stars);
        ac.PlayLvlWin();
    }

    /// <summary>
    /// After 1.5 s, the star count for this level is written and UpdUserProgress is called when the
    /// stars are at least the stored value, so an equal count is sent again. The list is assigned
    /// back through dm.allLvls.
    /// </summary>
    private IEnumerator UpdServer()
    {
        yield return new WaitForSeconds(1.5f);
        if (dm.allLvls[dm.curLvl] <= stars)
        {
            var lvlStars = dm.allLvls;
            lvlStars[dm.curLvl] = stars;
            dm.allLvls = lvlStars;
            ParseManager.instance.UpdUserProgress();
        }

        var tempCoins = dm.lvlsCoins;
        // Pads lvlsCoins with empty lists until index curLvl exists, then appends the coinIndex of
        // every coin marked coinCached on this level.
        for (int i = tempCoins.Count; i < dm.curLvl + 1; i++)
        {
            tempCoins.Add(new List<int>());
        }
        for (int i = 0; i < lg.coinsOnLevel.Count; i++)
        {
            if (lg.coinsOnLevel[i].coinCached)
            {
                tempCoins[dm.curLvl].Add(lg.coinsOnLevel[i].coinIndex);
            }
        }
        dm.lvlsCoins = tempCoins;
    }

    /// <summary>
    /// Moves the camera rig to the gun's height for the capture and then back to cameraPosY; x and
    /// z are left as they were.
    /// </summary>
    private void TakeScreenShot()
    {
        newCameraPos.y = mGunTR.position.y;
        cameraTR.position = newCameraPos;
        
        screenShot.OnlyTakeScreenShot();
        newCameraPos.y = cameraPosY;
        cameraTR.position = newCameraPos;
    }

    private void CheckGun()
    {
        // Compares integer parts: with a score of 12.2, a gun at 12.9 changes nothing, and a gun
        // at 13.1 sets the score to 13.1 and shows 11.
        if ((int)mGunTR.position.y > (int)gameScore)
        {
            gameScore = mGunTR.position.y;
            gUI.UpdateGameScoreLabel((int)gameScore - 2);
        }
        else if (mGunTR.position.y < cameraPosY - frustumHeight / 2)
        {
            GameOver();
        }

        // Remake level function
        if (mGunTR.position.y > wallsMax - maxHeight)
            AddOneWall();
        if (mGunTR.position.y > wallsMin + minHeight)
            RemoveOneWall();

        gunVelocity.x = mGun.rb.velocity.x;
        gunVelocity.y = mGun.rb.velocity.y;
        gunVelocity.z = mGun.rb.velocity.z;
        
        // Max horizontal speed
        if (gunVelocity.x > 2f)
            gunVelocity.x = Mathf.MoveTowards(gunVelocity.x, 2f, 0.4f);
        else if (gunVelocity.x < -2f)
            gunVelocity.x = Mathf.MoveTowards(gunVelocity.x, -2f, 0.4f);

        mGun.rb.velocity = gunVelocity;
    }

    private void UpdCopies()
    {
        // Correct X
        if (mGunTR.position.x > maxOffsetX)
            mGun.rb.MovePosition(new Vector3(-maxOffsetX, mGunTR.position.y, 0));
        if (mGunTR.position.x < -maxOffsetX)
            mGun.rb.MovePosition(new Vector3(maxOffsetX, mGunTR.position.y, 0));

        // Copy xR
        copyGunCopyRPos.x = mGunTR.position.x + maxOffsetX + maxOffsetX;
        copyGunCopyRPos.y = mGunTR.position.y;
        copyGunCopyRPos.z = 0;
        mGunCopyRTR.position = copyGunCopyRPos;

        // Copy xL
        copyGunCopyLPos.x = mGunTR.position.x - maxOffsetX - maxOffsetX;
        copyGunCopyLPos.y = mGunTR.position.y;
        mGunCopyLTR.position = copyGunCopyLPos;

        // Make all rot normal
        mGunCopyRTR.eulerAngles = mGunTR.eulerAngles;
        mGunCopyLTR.eulerAngles = mGunTR.eulerAngles;

        // Projection
        copyGunCopyRPos.x = mGunTR.position.x;
        copyGunCopyRPos.y = mGunTR.position.y;
        copyGunCopyRPos.z = 0;
        proj.position = copyGunCopyRPos;
        proj.eulerAngles = mGunTR.eulerAngles;
    }

    private void Shoot()
    {
        // Hoods to first shoot for start
        if (!firstTap)
        {
            firstTap = true;
            gUI.RemoveTutor();
            // Stones start on the first shot in Endless, and in Levels only when lg.giraOnLevel is
            // set.
            if (gType == GameType.Endless)
            {
                stoneActive = true;
                stoneThrower = StartCoroutine(StoneThrowerCoroutine());
            }
            else if (gType == GameType.Levels && lg.giraOnLevel)
            {
                stoneActive = true;
                stoneThrower = StartCoroutine(StoneThrowerCoroutine());
            }
        }

        // With unlimitBullets, the empty check is skipped, but AfterShoot still decrements, so the
        // count can go below zero.
        if (unlimitBullets)
        { }
        else if (bullets <= 0)
        {
            ac.PlayEmpty();
            return;
        }

        // The recoil direction is the unit vector from gunPoint_2 to gunPoint_1 in the xy plane.
        shootVec.x = mGun.gunPoint_1.position.x - mGun.gunPoint_2.position.x;
        shootVec.y = mGun.gunPoint_1.position.y - mGun.gunPoint_2.position.y;
        shootVec.Normalize();

        AfterShoot(shootVec);

        // Add move
        mGun.rb.isKinematic     = false;
        // Most of the old motion is dropped: with shotProps.x 1.5, the velocity is divided by 15.
        // The x push is then divided by shotProps.x, and a downward y is scaled by 1 -
        // shotProps.y, so -0.8 with shotProps.y 0.5 becomes -0.4. ShowGunVectors draws this same
        // shaping.
        mGun.rb.velocity        /= 10 * mGun.shotProps.x;
        shootVec.x              /= mGun.shotProps.x;
        if (shootVec.y < 0)
            shootVec.y              -= mGun.shotProps.y * shootVec.y;
        // The impulse is applied at gunPoint_2, so it can also spin the gun.
        mGun.rb.AddForceAtPosition(shootVec * mGun.shootForce, mGun.gunPoint_2.position, ForceMode.Impulse);

        if (mGun.anim != null)
            mGun.anim.SetTrigger("Reload");
    }

    private void AfterShoot(Vector3 vec)
    {
        if (ac != null)
            ac.PlayShoot(dm.curSkin);
        shootPosY = mGunTR.position.y;
        bullets --;
        gUI.UpdateBulletsLabel(bullets + "/" + mGun.bulletsMax);
        mGun.Shoot();

        // For shotgun
        if (mGun.bolidsCount > 1)
        {
            // Spreads the bolids evenly across bolidsAngle: 5 bolids over 40 degrees gives -20,
            // -10, 0, 10 and 20.
            float offset = mGun.bolidsAngle / (mGun.bolidsCount - 1);
            float start = -mGun.bolidsAngle / 2;

            for (int i = 0; i < mGun.bolidsCount; i++)
            {
                MakeBolid(start + offset * i);
            }
        }
        else
            MakeBolid(0);

        ShakeCamera(vec);
        MakeShell(mGun.gunPoint_1.position);
    }

    /// <summary>
    /// Takes the first bolid idle for 0.3 s, falling back to slot 0 when none is idle. Toggling it
    /// off and on re-enables it from scratch, and its x angle is the negated gun z rotation plus
    /// the spread.
    /// </summary>
    private void MakeBolid(float spreadAngle)
    {
        int index   = 0;
        for (int i = 0; i < bolidsCount; i++)
        {
            if (bolidsTime[i] + 0.3f <= globalGameTime)
            {
                index = i;
                break;
            }
        }

        bolids[index].SetActive(false);
        bolids[index].SetActive(true);
        bolids[index].transform.eulerAngles = new Vector3(-mGunTR.eulerAngles.z + spreadAngle, 90, 0);
        bolids[index].transform.position    = mGun.gunPoint_2.position;
        bolidsTime[index] = globalGameTime;
    }

    /// <summary>
    /// Uses the same 0.3 s slot reuse as MakeBolid.
    /// </summary>
    private void MakeBulletFX(Vector3 pos)
    {
        int index = 0;
        for (int i = 0; i < bulletsFXCount; i++)
        {
            if (bulletsFXTime[i] + 0.3f <= globalGameTime)
            {
                index = i;
                break;
            }
        }
        bulletsFX[index].SetActive(false);
        bulletsFX[index].SetActive(true);
        bulletsFX[index].transform.position = pos;
        bulletsFXTime[index] = globalGameTime;
    }

    private void MakeStarFX(Vector3 pos)
    {
        // A single star effect exists, so a new pickup restarts it at the new position.
        starFX.SetActive(false);
        starFX.SetActive(true);
        starFX.transform.position = pos;
    }

    private void MakeCoinFX(Vector3 pos)
    {
        int index = 0;
        for (int i = 0; i < coinsFXCount; i++)
        {
            if (coinsFXTime[i] + 0.3f <= globalGameTime)
            {
                index = i;
                break;
            }
        }
        coinsFX[index].SetActive(false);
        coinsFX[index].SetActive(true);
        coinsFX[index].transform.position = pos;
        coinsFXTime[index] = globalGameTime;
    }

    /// <summary>
    /// A shell slot is reused after 1 s, the length of its tween. The path runs in parent space
    /// from the spawn point through a point half as far out plus one unit along a random angle, at
    /// z cameraOffsetZ / 2, ending 0.3 units along that angle, one unit down and at z -1.
    /// </summary>
    private void MakeShell(Vector3 pos)
    {
        int shellIndex = 0;
        for (int i = 0; i < shellsCount; i++)
        {
            if (shellsTime[i] + 1.0f <= globalGameTime)
            {
                shellIndex = i;
                break;
            }
        }

        int rndAngle = Random.Range(0, 360);

        shells[shellIndex].SetActive(true);
        shells[shellIndex].transform.position = pos;
        shellsTime[shellIndex] = globalGameTime;

        shellPath[0].x = shells[shellIndex].transform.localPosition.x;
        shellPath[0].y = shells[shellIndex].transform.localPosition.y;
        shellPath[0].z = shells[shellIndex].transform.localPosition.z;

        shellPath[1].x = shellPath[0].x * 0.5f + Mathf.Sin(rndAngle * Mathf.Deg2Rad) * 1.0f;
        shellPath[1].y = shellPath[0].y * 0.5f + Mathf.Cos(rndAngle * Mathf.Deg2Rad) * 1.0f;
        shellPath[1].z = cameraOffsetZ / 2f;

        shellPath[2].x = Mathf.Sin(rndAngle * Mathf.Deg2Rad) * 0.3f;
        shellPath[2].y = Mathf.Cos(rndAngle * Mathf.Deg2Rad) * 0.3f - 1.0f;
        shellPath[2].z = -1;

        shellRot.x = Random.Range(-360, 360);
        shellRot.y = Random.Range(-360, 360);
        shellRot.z = Random.Range(-360, 360);

        shells[shellIndex].transform.DORotate(shellRot, 1.0f, RotateMode.LocalAxisAdd);
        // The callback captures this call's shellIndex, so each tween hides its own shell.
        shells[shellIndex].transform.DOLocalPath(shellPath, 1.0f, PathType.CatmullRom, PathMode.Full3D).OnComplete(() =>
        {
            shells[shellIndex].SetActive(false);
        });
    }

    /// <summary>
    /// The first stone warning comes 5 s after the first shot, then every 5 to 9 s (the integer
    /// maximum is excluded) until stoneActive is cleared.
    /// </summary>
    private IEnumerator StoneThrowerCoroutine()
    {
        yield return new WaitForSeconds(5f);
        while (stoneActive)
        {
            yield return new WaitForSeconds(Random.Range(5, 10));
            PrepareForStone();
        }
    }

    private void PrepareForStone()
    {
        if (!stoneActive)
            return;
        float xPos = Random.Range(0.1f, 0.9f);
        giraNotif.Appear(xPos);
        StartCoroutine(ThrowStone(xPos));
    }

    /// <summary>
    /// The stone falls 3 s after its warning, even if the run ended meanwhile. rPosX 0.1 to 0.9
    /// maps linearly onto -maxOffsetX to maxOffsetX, so 0.1 gives -0.8 * maxOffsetX; it spawns 3
    /// units above the top of the view and is destroyed after 3 s.
    /// </summary>
    private IEnumerator ThrowStone(float rPosX)
    {
        yield return new WaitForSeconds(3f);
        GameObject newStone = Instantiate(stonePrefab);
        newStone.transform.position = new Vector3(maxOffsetX * 2f * rPosX - maxOffsetX, cameraTR.position.y + frustumHeight / 2f + 3f, 0f);
        newStone.GetComponent<Rigidbody>().isKinematic = false;
        giraNotif.Disappear();
        Destroy(newStone, 3f);
    }

    public void AddBullets(GameObject bullet)
    {
        if (gState == GameState.GameOver)
            return;
        // Removed from levelObjects so AddOneWall never reactivates a collected pickup.
        if (gType == GameType.Levels)
            lg.levelObjects.Remove(bullet.transform);
        // Below max, the magazine refills to max; at or above max, the pickup adds one, so 8/8
        // becomes 9/8.
        if (bullets < mGun.bulletsMax)
        {
            bullet.SetActive(false);
            bullets = mGun.bulletsMax;
            gUI.UpdateBulletsLabel(bullets + "/" + mGun.bulletsMax);
        }
        else
        {
            bullet.SetActive(false);
            bullets ++;
            gUI.UpdateBulletsLabel(bullets + "/" + mGun.bulletsMax);
        }

        ac.PlayPickUPBullets();
        MakeBulletFX(bullet.transform.position);
    }

    public void PickCoin(GameObject coin)
    {
        if (gState == GameState.GameOver)
            return;
        if (gType == GameType.Levels)
        {
            // coinCached lets UpdServer record which level coins were taken.
            coin.GetComponent<Coin>().coinCached = true;
            lg.levelObjects.Remove(coin.transform);
        }
        coins ++;
        gUI.UpdateCoinsLabel(dm.curCoins + coins);
        coin.SetActive(false);
        ac.PlayPickUPCoin();

        MakeCoinFX(coin.transform.position);
    }

    public void PickStar(GameObject star)
    {
        if (gState == GameState.GameOver)
            return;
        if (gType == GameType.Levels)
            lg.levelObjects.Remove(star.transform);
        // UpdateStar gets the count before the increment, so the first star passes 0, while
        // PlayPickUPStar gets the count after it.
        gUI.UpdateStar(stars);
        stars ++;
        star.SetActive(false);
        ac.PlayPickUPStar(stars);
        MakeStarFX(star.transform.position);
    }

    public void PickJump(GameObject jump)
    {
        tempJumper = jump.GetComponent<Jumper>();
        tempJumper.Flash();
        // Flash always runs, but hits within 0.1 s of the last accepted one give no push.
        if (globalGameTime - 0.1f > jumpTouchTime)
        {
            jumpTouchTime   = globalGameTime;

            MakeContact();

            // Repeat hits on one index count up from 0 at the first hit, so the sixth consecutive
            // hit and later ones push with 30 instead of 20; velocity is cut to a tenth before
            // each impulse along the jumper's up axis.
            if (tempJumper.index == jumperIndex)
            {
                jumperIndexCount ++;
                if (jumperIndexCount >= 5)
                {
                    mGun.rb.velocity /= 10;
                    mGun.rb.AddForce(jump.transform.up * 30, ForceMode.Impulse);
                }
                else
                {
                    mGun.rb.velocity /= 10;
                    mGun.rb.AddForce(jump.transform.up * 20, ForceMode.Impulse);
                }
            }
            else
            {
                jumperIndex         = tempJumper.index;
                jumperIndexCount    = 0;
                mGun.rb.velocity /= 10;
                mGun.rb.AddForce(jump.transform.up * 20, ForceMode.Impulse);
            }
        }
    }

    public void PickBlock(GameObject block)
    {
        StartCoroutine(RemoveBlock(block));
    }

    /// <summary>
    /// The block is hidden 0.1 s after the hit rather than at once.
    /// </summary>
    private IEnumerator RemoveBlock(GameObject block)
    {
        yield return new WaitForSeconds(0.1f);
        block.SetActive(false);
    }

    public void CheckWalls()
    { }

    public void MakeContact()
    {
        ac.PlayContact();
    }

    private void CheckTouches()
    {
        if (gState != GameState.Playing)
            return;
        
        // Only the first touch is read. Began fires at once, Stationary keeps firing every
        // shootSpeed seconds, and Moved does neither, so dragging the finger pauses auto-fire.
        if (Input.touchCount > 0)
        {
            if (Input.touches[0].phase == TouchPhase.Began)
            {
                Shoot();
                touchTime = globalGameTime;
            }
            else if (Input.touches[0].phase == TouchPhase.Stationary)
            {
                if (touchTime + mGun.shootSpeed <= globalGameTime)
                {
                    touchTime = globalGameTime;
                    Shoot();
                }
            }
            else if (Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
            {
                touchTime = 0;
            }
        }
    }

    /// <summary>
    /// Draws 180 rays from the origin, one every 2 degrees, shaped like a recoil impulse in Shoot,
    /// each visible for 100 s.
    /// </summary>
    private void ShowGunVectors()
    {
        float rays = 180f;
        float add = 360f / rays;

        for (int i = 0; i < rays; i++)
        {
            Vector3 dir = new Vector3(Mathf.Sin(add * i * Mathf.Deg2Rad) * 2.0f, Mathf.Cos(add * i * Mathf.Deg2Rad) * 2.0f, 0);
            dir.Normalize();
            dir.x /= mGun.shotProps.x;
            if (dir.y < 0)
                dir.y -= mGun.shotProps.y * dir.y;
            Debug.DrawLine(Vector3.zero, dir, Color.yellow, 100);
        }
    }

    public void ReloadScene()
    {
        // Loads build index 2, the same scene Restart loads.
        SceneManager.LoadScene(2);
    }

    /// <summary>
    /// Waits for the splash to close, marks a return to the level list in Levels, and stores the
    /// encoded screenshot in dm.curScreenShot before loading build index 1.
    /// </summary>
    private IEnumerator ToStart()
    {
        yield return new WaitForSeconds(0.5f);
        gs.CloseSplash();
        yield return new WaitForSeconds(0.5f);
        if (gType == GameType.Levels)
            dm.fromHomeToLevels = true;
        dm.curScreenShot = screenShot.EncodedScreenShot();
        SceneManager.LoadSceneAsync(1);
        yield return 0;
    }

    private IEnumerator Restart()
    {
        yield return new WaitForSeconds(0.5f);
        gs.CloseSplash();
        yield return new WaitForSeconds(0.5f);
        SceneManager.LoadSceneAsync(2);
        yield return 0;
    }

    /// <summary>
    /// CheckTouches acts only in Playing; GameOver also stops the camera from following and makes
    /// pickups and repeat ends do nothing.
    /// </summary>
    public enum GameState
    {
        Undefind,
        Wait,
        Playing,
        Pause,
        GameOver
    }

    /// <summary>
    /// Start chooses between Endless and Levels; Endless streams random sections, while Levels
    /// shows and hides the objects from lg.
    /// </summary>
    public enum GameType
    {
        Undefind,
        Endless,
        Levels
    }
}
