using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MembershipScript : MonoBehaviour
{
    private const string IosStoreString = " iTunes";
    [SerializeField] private Guns guns;
    [SerializeField] private MeshFilter[] gunsMesh;
    [SerializeField] private MeshRenderer[] gunsMeshRenderer;
    [SerializeField] private Transform gunsNode;
    [SerializeField] private GameObject camera;
    [SerializeField] private Transform button;
    [SerializeField] private GameObject closeBtn;
    [SerializeField] private Text buyBtnText;
    [SerializeField] private Text buyBtnAddText;
    [SerializeField] private Text buyMonthBtnText;
    [SerializeField] private Text buyYearBtnText;
    [SerializeField] private Text _subscriptionText;
    private Vector3[] startPoses = new Vector3[12];
    private float[] startOffsets = new float[12];
    private bool buttonPressed;
    public static event System.Action OnMembershipClosed;
    private string _subscriptionUrl;

    private const string SubscriptionText = "This is an <color=#C600FFFF>Auto-renewable subscription</color>. Payment is charged" +
        "\nto{0} Account at confirmation. Subscription is renewed unless" +
        "\nturned off at least 24-hours before the period ends; account will" +
        " be charged for renewal as well. You can turn it off in your Account Settings. " +
        "Any unused portion of a free trial period, if offered, will be forfeited when the user " +
        "purchases a subscription to that publication, where applicable." +
        "\n<color=#C600FFFF>Privacy Policy</color> and <color=#C600FFFF>Terms of Use</color>.";
    string GetSubscriptionUrl()
    {
        string result = DefaultSettings.SubscriptionUrl;
#if UNITY_ANDROID && !UNITY_EDITOR
        result = DefaultSettings.SubscriptionUrlAndroid;
#endif
        return result;
    }

    string GetMembershipText()
    {
        string storeString = IosStoreString;
#if UNITY_ANDROID && !UNITY_EDITOR
        storeString = string.Empty;
#endif
        return string.Format(SubscriptionText, storeString);
    }

    private void Awake()
    {
        for(int i = 0; i < 12; i++)
        {
            startPoses[i] = gunsMesh[i].transform.position;
            startOffsets[i] = Random.Range(-1f, 1f);
        }
    }

    private void Start()
    {
        _subscriptionText.text = GetMembershipText();
        _subscriptionUrl = GetSubscriptionUrl();
    }

    void OnEnable()
    {
        InAppManager.OnBoughtSubscr += CloseMembership;
        Reset();
        DataManager.instance.HideBanner();
        DataManager.instance.membershipOnScreen = true;
#if UNITY_PURCHASING
        InAppManager.OnNeedToUnHideScreen += CloseMembership;
#endif
    }

    void OnDisable()
    {
        InAppManager.OnBoughtSubscr -= CloseMembership;
        camera.SetActive(false);
        DataManager.instance.membershipOnScreen = false;
        DataManager.instance.ShowBanner();
#if UNITY_PURCHASING
        InAppManager.OnNeedToUnHideScreen -= CloseMembership;
#endif
    }

    [EasyButtons.Button]
    private void Reset()
    {
        camera.SetActive(true);
        for(int i = 0; i < 12; i++)
        {
            gunsMesh[i].mesh = guns.guns[i].mesh;
            gunsMeshRenderer[i].sharedMaterial = guns.guns[i].gunMatUI;
            gunsMeshRenderer[i].sharedMaterial.mainTexture = guns.guns[i].skins[5].skin;
            gunsMeshRenderer[i].sharedMaterial.SetColor("_Color", Color.white);
            gunsMeshRenderer[i].sharedMaterial.SetColor("_ToonColor", Color.white);
        }
        if (DataManager.instance.weekSubscriptionUsed)
        {
            buyBtnText.text = "DIAMOND MEMBERSHIP";
            buyBtnText.fontSize = 60;
            buyBtnAddText.text = (InAppManager.instance.InfoRecieved ? InAppManager.instance.GetFullPriceByInAppTypeAndIndex(InAppType.SubWeek, 0) : "3.99 USD") + " per week";
        }
        else
        {
            buyBtnText.text = "TRY FOR FREE";
            buyBtnText.fontSize = 80;
            buyBtnAddText.text = "3 days free trial, then " + (InAppManager.instance.InfoRecieved ? InAppManager.instance.GetFullPriceByInAppTypeAndIndex(InAppType.SubWeek, 0) : "3.99 USD") + " per week";
        }
        if (InAppManager.instance.InfoRecieved && buyMonthBtnText != null && buyYearBtnText != null)
        {
            buyMonthBtnText.text = "1 MONTH / " + InAppManager.instance.GetFullPriceByInAppTypeAndIndex(InAppType.SubMonth, 0);
            buyYearBtnText.text = "1 YEAR / " + InAppManager.instance.GetFullPriceByInAppTypeAndIndex(InAppType.SubYear, 0);
        }
        StartCoroutine(ButtonAnim());
    }

    IEnumerator ButtonAnim()
    {
        while(true)
        {
            if(!buttonPressed)
            {
                button.DOKill();
                button.DOScale(0.9f, 0.2f).OnComplete(() => {
                    if (!buttonPressed) button.DOScale(1f, 0.5f).SetEase(Ease.OutElastic, 1f);
                });
            }
            yield return new WaitForSeconds(2f);
        }
    }

    IEnumerator CloseAppear()
    {
        yield return new WaitForSeconds(3f);
        closeBtn.SetActive(true);
    }

    public void PressBtn()
    {
        buttonPressed = true;
    }

    public void UnPressBtn()
    {
        buttonPressed = false;
    }

    public void PlayBtnSound()
    {
       AudioController.instance.PlayButton();
    }

    public void BuyMemberShip(int i)
    {
        if(InAppManager.instance.InfoRecieved)
        {            
            if (i == 0)
            {
                InAppManager.instance.BuyByInAppTypeAndIndex(InAppType.SubWeek, 0);
            }
            else if(i == 1)
            {
                InAppManager.instance.BuyByInAppTypeAndIndex(InAppType.SubMonth, 0);
            }
            else if(i == 2)
            {
                InAppManager.instance.BuyByInAppTypeAndIndex(InAppType.SubYear, 0);
            }
        }
        else
        {
            CloseMembership();
        }
    }

    public void CloseMembership()
    {
        if (OnMembershipClosed != null)
        {
            OnMembershipClosed();
        }
        gameObject.SetActive(false);
    }

    private void Update()
    {
        for(int i = 0; i < 12; i++)
        {
            startOffsets[i] += 0.02f;
            startPoses[i].y += Mathf.Sin(startOffsets[i]) / 400f;
            gunsMesh[i].transform.position = startPoses[i];
        }
    }

    public void MembershipDiscriptionBtnPressed(int index)
    {
        switch(index)
        {
            case 0:
                Application.OpenURL(_subscriptionUrl);
                break;
            case 1:
                Application.OpenURL(DefaultSettings.PrivacyUrl);
                break;
            case 2:
                Application.OpenURL(DefaultSettings.TermsUrl);
                break;
        }
    }
}
