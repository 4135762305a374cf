/*
 * Plays a gun's fire flash, switches its colliders between trigger and solid, and turns touches
 * into GameController calls. Shoot restarts a sprite and fades the material's _Fade from 1 to 0,
 * while the collision callbacks use the GameController cached in Start.
 */
using UnityEngine;
using DG.Tweening;

public class Gun : MonoBehaviour
{
    GameController gc;

    public Rigidbody rb;
    public Transform gunPoint_1;
    public Transform gunPoint_2;
    public GameObject shootSpr;
    public BoxCollider[] colliders;
    public Animator anim;
    public Material material;

    public int bolidsCount;
    public int bolidsAngle;

    [HideInInspector]
    public int bulletsMax;
    [HideInInspector]
    public float shootForce;
    [HideInInspector]
    public float shootSpeed;

    [HideInInspector]
    public Vector2 shotProps = new Vector2(2F, 0.8F);

    void Start()
    {
        gc = GameController.instance;
        // Starts the flash fully faded out.
        material.SetFloat("_Fade", 0F);
    }

    public void MakeAsCopy()
    {
        // Trigger colliders pass through objects but still raise OnTriggerEnter.
        for (int i = 0; i < colliders.Length; i++)
            colliders[i].isTrigger = true;
    }

    public void MakeAsNormal()
    {
        for (int i = 0; i < colliders.Length; i++)
            colliders[i].isTrigger = false;
    }

    public void Shoot()
    {
        // Switching the sprite off and then on restarts it even while it is still showing.
        shootSpr.SetActive(false);
        shootSpr.SetActive(true);
        // Stops any running fade so that rapid shots restart from 1 over 0.2 s.
        material.DOKill();
        material.SetFloat("_Fade", 1F);
        material.DOFloat(0, "_Fade", 0.2F);
    }

    void OnTriggerEnter(Collider other)
    {
        // The layer number picks the call, and unlisted layers are ignored.
        switch (other.gameObject.layer)
        {
            case Layers.Bullets:
                gc.AddBullets(other.gameObject);
                break;
            case Layers.Coins:
                gc.PickCoin(other.gameObject);
                break;
            case Layers.Jumper:
                gc.PickJump(other.gameObject);
                break;
            case Layers.Exit:
                gc.MakeContact();
                gc.NextLvl();
                break;
            case Layers.Star:
                gc.PickStar(other.gameObject);
                break;
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // Any solid hit reports contact, whatever its layer.
        gc.MakeContact();
    }
}
