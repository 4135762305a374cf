/*
 * Checks a store purchase in stages picked by a strength level: skip, local receipt validation
 * with Unity IAP's cross-platform validator, a JSON POST to a verification server whose reply is
 * searched for marker text, and finally a Parse lookup that rejects a transaction ID already
 * stored and records a new one. The public methods start one coroutine per platform, and that
 * coroutine may chain into the shared ID check. Results reach the caller only through three
 * callbacks: success, failure (rejected receipt or reused ID) and server error (no reply in time
 * or no database connection). The timeout field bounds both the server wait and the Parse wait.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using Parse;
using System;
using System.Security;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

public class InAppVerifier : MonoBehaviour
{
    #region Internal members

    /// <summary>
    /// Levels are cumulative: DontVerify succeeds at once, LocalVerify stops after the local
    /// validator, ReceiptVerify adds the server check, and ReceiptAndIDVerify adds the Parse
    /// uniqueness check.
    /// </summary>
    public enum VerificationStrenght
    {
        DontVerify,
        LocalVerify,
        ReceiptVerify,
        ReceiptAndIDVerify
    }

    public delegate void VerifySuccess(Product product);

    public delegate void VerifyFail(Product product);

    public delegate void VerifyServerError(Product product);

    /// <summary>
    /// Pulls the signed purchase JSON and its signature out of the unified receipt, whose Payload
    /// field is itself a JSON string, so it is parsed twice.
    /// </summary>
    private class GooglePurchaseData
    {
        public string inAppPurchaseData;
        public string inAppDataSignature;

        public GooglePurchaseData(string receipt)
        {
            try
            {
                GooglePurchaseReceipt rec = JsonUtility.FromJson<GooglePurchaseReceipt>(receipt);
                GooglePurchasePayload recp = JsonUtility.FromJson<GooglePurchasePayload>(rec.Payload);
                this.inAppPurchaseData = recp.json;
                this.inAppDataSignature = recp.signature;
            }
            catch
            {
                Debug.Log("Verifyer: Could not parse receipt: " + receipt);
                this.inAppPurchaseData = string.Empty;
                this.inAppDataSignature = string.Empty;
            }
        }

        // Get receipt data for google play verifier
        public string GetVerifierReceiptData()
        {
            if (string.IsNullOrEmpty(this.inAppPurchaseData) || string.IsNullOrEmpty(this.inAppDataSignature))
            {
                return string.Empty;
            }

            // The data is inserted unquoted because it is already JSON text, while the signature
            // is quoted; e.g. data {"orderId":"a"} and signature xyz give {
            // "data":{"orderId":"a"}, "signature":"xyz"}.
            string receiptData = "{ \"data\":" + this.inAppPurchaseData + ", \"signature\":\"" + this.inAppDataSignature + "\"}";
            return receiptData;
        }

        #region Internal structs

        [Serializable]
        private struct GooglePurchasePayload
        {
            public string json;
            public string signature;
        }

        [Serializable]
        private struct GooglePurchaseReceipt
        {
            public string Payload;
        }

        #endregion
    }

    /// <summary>
    /// Mirrors the unified receipt JSON; on iOS only Payload is used, as the receipt text sent to
    /// the server.
    /// </summary>
    [Serializable]
    public class ReceiptInfo
    {
        public string Store;
        public string TransactionID;
        public string Payload;
    }

    #region Const variables

    private const string kiOSServerURL = "https://s.iapcheck.example/iap/v-apple/";
    private const string kAndroidServerURL = "https://s.iapcheck.example/iap/v-android/";

    /// <summary>
    /// Replies are matched with Contains anywhere in the text, and VALIDATED is tested first;
    /// neither of the other two markers contains it.
    /// </summary>
    private const string kValidatedSign = "VALIDATED";
    private const string kNotValidatedSign = "NOT VALID";
    private const string kValidateErrorSign = "VALIDATEERROR";

    /// <summary>
    /// Parse class and column that hold transaction IDs already accepted.
    /// </summary>
    private const string kInAppParseClassName = "InApp";
    private const string kInAppParseKey = "transID";

    /// <summary>
    /// Poll step in seconds; with the default 8 s timeout a wait ends after about 80 polls.
    /// </summary>
    private const float kCheckPeriod = 0.1f;

    #endregion

    /// <summary>
    /// Seconds allowed for each network wait, so ReceiptAndIDVerify can wait up to twice this in
    /// total.
    /// </summary>
    [SerializeField] private float _checkTimeout = 8f;

    [SerializeField] private ParseManager _pm;

    // apple private verify key
    [SerializeField] private string _iOSPrivateKey = String.Empty;

	// google public live verify key
    [SerializeField] private string _googlePublicLiveKey = String.Empty;
	// google public sandbox verify key
    [SerializeField] private string _googlePublicSandboxKey = String.Empty;

    private string _newReceipt = String.Empty;

    /// <summary>
    /// Holds the latest Parse lookup; starting another ID check replaces the reference.
    /// </summary>
    private Task<Parse.ParseObject> _task;

    #endregion

    #region Public methods

    /// <summary>
    /// Runs as a coroutine on this component, so it stops if the object is disabled or destroyed
    /// before a callback fires.
    /// </summary>
    public void VerifyPurchaseIOS(Product product, VerifySuccess VSuccsessFunc,
        VerifyFail VFailFunc, VerifyServerError VServerErrorFunc,
        VerificationStrenght verificationStrenght = VerificationStrenght.ReceiptVerify, bool mustBeUnique = false)
    {
        StartCoroutine(VerifyPurchaseIOSAppStoreCorutine(product, VSuccsessFunc, VFailFunc, VServerErrorFunc,
            verificationStrenght, mustBeUnique));
    }

    public void VerifyPurchaseAndroidGoogle(Product product, VerifySuccess VSuccsessFunc, VerifyFail VFailFunc,
        VerifyServerError VServerErrorFunc,
        VerificationStrenght verificationStrenght = VerificationStrenght.ReceiptVerify)
    {
        StartCoroutine(VerifyPurchaseAndroidGoogleCorutine(product, VSuccsessFunc, VFailFunc, VServerErrorFunc,
            verificationStrenght));
    }

    #endregion

    #region Internal methods

    private IEnumerator VerifyPurchaseIOSAppStoreCorutine(Product product, VerifySuccess VSuccsessFunc,
        VerifyFail VFailFunc, VerifyServerError VServerErrorFunc, VerificationStrenght verificationStrenght,
        bool mustBeUnique)
    {
        // product.receipt is the unified JSON; its Payload is the store receipt forwarded to the
        // server.
        ReceiptInfo rInfo = JsonUtility.FromJson<ReceiptInfo>(product.receipt);
        AppleInAppPurchaseReceipt parsedReceipt = null;

        string receipt = rInfo.Payload;
        if (verificationStrenght == VerificationStrenght.DontVerify)
        {
            Debug.Log(Time.realtimeSinceStartup + " Verifyer: Validation disabled, success");
            VSuccsessFunc(product);
            yield break;
        }

        Debug.Log(Time.realtimeSinceStartup + " Verifyer: Starting local verification");
        // The validator is built from the tangle data and the app identifier; Validate throws
        // IAPSecurityException when the receipt fails.
        CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(),
            Application.identifier);
        try
        {
            // On Google Play, result has a single product ID.
            // On Apple stores, receipts contain multiple products.
            IPurchaseReceipt[] result = validator.Validate(product.receipt);
            if (result.Length > 0)
            {
                // Only the first parsed receipt is kept; its original transaction ID drives the
                // later uniqueness check.
                parsedReceipt = result[0] as AppleInAppPurchaseReceipt;
            }
            Debug.Log(Time.realtimeSinceStartup + " Verifyer: Local validating finished");
        }
        catch (IAPSecurityException)
        {
            Debug.Log(Time.realtimeSinceStartup + " Verifyer: Local validation failed");
            VFailFunc(product);
            yield break;
        }

        if (verificationStrenght == VerificationStrenght.LocalVerify)
        {
            VSuccsessFunc(product);
            yield break;
        }

        Debug.Log(Time.realtimeSinceStartup + " Verifyer: Starting server verification");
        string quary = "{\"receiptdata\":\"" + receipt + "\",\"password\":\"" + _iOSPrivateKey + "\"}";
        byte[] postData = Encoding.UTF8.GetBytes(quary);
        Dictionary<string, string> headers = new Dictionary<string, string> {{"Content-Type", "application/json"}};

        float timeOut = _checkTimeout;
        WWW www = new WWW(kiOSServerURL, postData, headers);
        // Each pass subtracts one poll step and waits that long, so the loop ends when the request
        // finishes or the countdown reaches zero.
        while (!www.isDone && timeOut > 0f)
        {
            timeOut -= kCheckPeriod;
            yield return new WaitForSeconds(kCheckPeriod);
        }

        // An unfinished request counts as a server error, not as a failed purchase.
        if (www.isDone)
        {
            Debug.Log(Time.realtimeSinceStartup + " Verifyer: Server answer recieved");
            string returnText = www.text;
            if (returnText.Contains(kValidatedSign))
            {
                if (verificationStrenght == VerificationStrenght.ReceiptVerify)
                {
                    VSuccsessFunc(product);
                    yield break;
                }

                // If local validation produced no Apple receipt, the else branch reports success
                // without an ID check.
                if (verificationStrenght == VerificationStrenght.ReceiptAndIDVerify && parsedReceipt != null)
                {
                    string transactionID = parsedReceipt.originalTransactionIdentifier;
                    Debug.Log(Time.realtimeSinceStartup +
                              " Verifyer: Receipt valideted, starting transaction ID verification. ID = " +
                              transactionID);

                    // Waits for the ID check, which calls the callbacks itself.
                    yield return StartCoroutine(IdVerifyCorutine(transactionID, product, VSuccsessFunc, VFailFunc,
                        VServerErrorFunc));
                }
                else
                {
                    VSuccsessFunc(product);
                }
            }
            else if (returnText.Contains(kNotValidatedSign) || returnText.Contains(kValidateErrorSign))
            {
                VFailFunc(product);
            }
            else
            {
                VFailFunc(product);
            }
        }
        else
        {
            Debug.Log(Time.realtimeSinceStartup + " Verifyer: Server timed out!");
            VServerErrorFunc(product);
        }
    }

    private IEnumerator VerifyPurchaseAndroidGoogleCorutine(Product product, VerifySuccess VSuccsessFunc,
        VerifyFail VFailFunc, VerifyServerError VServerErrorFunc, VerificationStrenght verificationStrenght)
    {
        // Built before the DontVerify check; the constructor catches its own parse errors.
        GooglePurchaseData googleReceiptdata = new GooglePurchaseData(product.receipt);

        // Android takes the uniqueness key from the product rather than from the validated
        // receipt.
        string transactionID = product.transactionID;
        if (verificationStrenght == VerificationStrenght.DontVerify)
        {
            Debug.Log(Time.realtimeSinceStartup + " Verifyer: Validation disabled, success");
            VSuccsessFunc(product);
            yield break;
        }

        Debug.Log(Time.realtimeSinceStartup + " Verifyer: Starting local verification");
        CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(),
            Application.identifier);
        try
        {
            // On Google Play, result has a single product ID.
            // On Apple stores, receipts contain multiple products.
            IPurchaseReceipt[] result = validator.Validate(product.receipt);
            Debug.Log(Time.realtimeSinceStartup + " Verifyer: Local validating finished");
        }
        catch (IAPSecurityException)
        {
            Debug.Log(Time.realtimeSinceStartup + " Verifyer: Local validation failed");
            VFailFunc(product);
            yield break;
        }

        if (verificationStrenght == VerificationStrenght.LocalVerify)
        {
            VSuccsessFunc(product);
            yield break;
        }

        Debug.Log(Time.realtimeSinceStartup + " Verifyer: Starting server verification");

        string receiptData = googleReceiptdata.GetVerifierReceiptData();
        Debug.Log("Verifier: receiptdata: " + receiptData);
        // pks and pkl carry the sandbox and live keys; receiptData is inserted as a JSON object,
        // not a string.
        string quary = "{\"receiptdata\":" + receiptData + ",\"pks\":\"" + _googlePublicSandboxKey + "\", \"pkl\":\"" +
                       _googlePublicLiveKey + "\"}";
        Debug.Log(Time.realtimeSinceStartup + " Verifyer: quary:  " + quary);
        byte[] postData = Encoding.UTF8.GetBytes(quary);
        Dictionary<string, string> headers = new Dictionary<string, string> {{"Content-Type", "application/json"}};

        float timeOut = _checkTimeout;
        WWW www = new WWW(kAndroidServerURL, postData, headers);
        while (!www.isDone && timeOut > 0f)
        {
            timeOut -= kCheckPeriod;
            yield return new WaitForSeconds(kCheckPeriod);
        }

        if (www.isDone)
        {
            Debug.Log(Time.realtimeSinceStartup + " Verifyer: Server answer recieved");
            string returnText = www.text;
            if (returnText.Contains(kValidatedSign))
            {
                if (verificationStrenght == VerificationStrenght.ReceiptVerify)
                {
                    VSuccsessFunc(product);
                    yield break;
                }

                // Unlike the iOS path, there is no null guard here, because the ID comes from the
                // product.
                if (verificationStrenght == VerificationStrenght.ReceiptAndIDVerify)
                {
                    Debug.Log(Time.realtimeSinceStartup +
                              " Verifyer: Receipt valideted, starting transaction ID verification. ID = " +
                              transactionID);

                    yield return StartCoroutine(IdVerifyCorutine(transactionID, product, VSuccsessFunc, VFailFunc,
                        VServerErrorFunc));
                }
                else
                {
                    VSuccsessFunc(product);
                }
            }
            else if (returnText.Contains(kNotValidatedSign) || returnText.Contains(kValidateErrorSign))
            {
                VFailFunc(product);
            }
            else
            {
                VFailFunc(product);
            }
        }
        else
        {
            Debug.Log(Time.realtimeSinceStartup + " Verifyer: Server timed out!");
            VServerErrorFunc(product);
        }
    }

    /// <summary>
    /// Looks up the transaction ID in Parse: a match means reuse and fails, no match stores the ID
    /// and succeeds, and no timely answer is a server error.
    /// </summary>
    private IEnumerator IdVerifyCorutine(string transactionID, Product product, VerifySuccess VSuccsessFunc,
        VerifyFail VFailFunc, VerifyServerError VServerErrorFunc)
    {
        ParseQuery<ParseObject> quary = ParseObject.GetQuery(kInAppParseClassName).WhereEqualTo(kInAppParseKey, transactionID);

        float timeOut = _checkTimeout;
        Debug.Log(Time.realtimeSinceStartup + " Verifyer: Parse vaidation quary");
        _task = quary.FirstOrDefaultAsync();
        bool stopFlag = false;
        // Polls until the task ends in any way or the timeout runs out.
        while (!_task.IsCompleted && !_task.IsFaulted && !_task.IsCanceled && timeOut > 0f && stopFlag == false)
        {
            timeOut -= kCheckPeriod;
            if (_task.Exception != null)
            {
                stopFlag = true;
            }

            yield return new WaitForSeconds(kCheckPeriod);
        }

        // An unfinished or faulted lookup is reported as a server error.
        if (!_task.IsCompleted || _task.IsFaulted)
        {
            Debug.Log(Time.realtimeSinceStartup + " Verifyer: Parse validation failed, no connection to DB server");
            VServerErrorFunc(product);
        }
        else
        {
            ParseObject result = _task.Result;
            if (result != null)
            {
                Debug.Log(Time.realtimeSinceStartup + " Verifyer: Parse validation failed, transaction already used");
                VFailFunc(product);
            }
            else
            {
                ParseObject iapPurchase = new ParseObject(kInAppParseClassName);
                iapPurchase[kInAppParseKey] = transactionID;

                // Success is reported without waiting for the save to finish.
                Task iapSave = iapPurchase.SaveAsync();
                Debug.Log(Time.realtimeSinceStartup + " Verifyer: Parse validation transaction OK");
                VSuccsessFunc(product);
            }
        }
    }

    #endregion
}
