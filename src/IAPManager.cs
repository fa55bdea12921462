/*
 * Drives buying a lifetime home account through Unity IAP, then registers a user account tied to
 * the store transaction. PurchaseLifetimeHomeAccount stores the caller's callback and asks the
 * store to buy, and the store answers through ProcessPurchase or OnPurchaseFailed. ProcessPurchase
 * looks the transaction up on the data service: a new transaction opens the register panel, an
 * unbound one is cached and handed to the controller, and a bound one prompts a login for the
 * bound user. OnRegisterSubmit registers the user, reports success through the callback, then
 * binds the transaction to the new user id. The callback, transaction id and entered credentials
 * are shared fields, and several paths invoke the callback without a null check, so a purchase or
 * finish call has to set it first.
 */
using UnityEngine;
using System;
using UnityEngine.Purchasing;
using PelvaNix;
using PelvaNix.Utilities;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.Login;
using PelvaNix.Bloxels.EduWebservice;

public class IAPManager : MonoBehaviour, IStoreListener, IRegisterPanelListener
{
    public enum BloxelsProduct
    {
        LIFETIME_HOME_ACCOUNT
    }
    /// <summary>
    /// Stays null until the store calls OnInitialized.
    /// </summary>
    public IStoreController StoreController { get { return _storeController; } }

    private bool _buyEnabled = false;
    /// <summary>
    /// Start initializes purchasing only while this is true, and a failed store initialization sets
    /// it back to false.
    /// </summary>
    public bool BuyEnabled
    {
        get { return _buyEnabled; }
    }

    #region Product IDs

    public const string SourcePlatform = "";

    /// <summary>
    /// Registered with the store as a non-consumable, and ProcessPurchase matches purchases against
    /// it with an ordinal, case-sensitive comparison.
    /// </summary>
    public const string PRODUCT_ID_LIFETIME_HOME_ACCOUNT = "";
    #endregion

    [SerializeField]
    private Controller _controller;

    [SerializeField]
    private GameObject _overlayContainer;
    public GameObject OverlayContainer
    {
        get { return _overlayContainer; }
    }

    [SerializeField]
    private GameObject _registerPanelPrefab;
    public GameObject RegisterPanelPrefab
    {
        get { return _registerPanelPrefab; }
    }

    /// <summary>
    /// The register panel on screen, or null when none is open; CloseRegisterPanel destroys it and
    /// clears this field.
    /// </summary>
    private RegisterPanel _currentRegisterPanel;
    
    private IStoreController _storeController;          // The Unity Purchasing system.
    private IExtensionProvider _storeExtensionProvider; // The store-specific Purchasing subsystems.
    private ConfigurationBuilder _builder;

    /// <summary>
    /// Arguments are success flag, failure reason, message, email and password, in that order. Each
    /// PurchaseLifetimeHomeAccount or FinishPurchaseLifetimeHomeAccount call replaces it, so only
    /// the most recent caller hears the outcome.
    /// </summary>
    private Action<bool, PurchaseFailureReason, string, string, string> _purchaseCompleteCallback;

    /// <summary>
    /// Read by ProcessPurchase and by the bind step after registration;
    /// FinishPurchaseLifetimeHomeAccount fills it from UserSessionPrefs when it is empty.
    /// </summary>
    private string _transactionId;

    /// <summary>
    /// Kept from the last OnRegisterSubmit and passed back through the callback; they stay null
    /// until a submit happens.
    /// </summary>
    private string _username;
    private string _email;
    private string _password;

    private void Start()
    {
        if (_buyEnabled && _storeController ==  null)
        {
            InitializePurchasing();
        }
    }

    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return _storeController != null && _storeExtensionProvider != null;
    }

    private void InitializePurchasing()
    {
        // Once the store has answered, this prevents a second UnityPurchasing.Initialize call.
        if (IsInitialized())
        {
            return;
        }
        
        _builder = null;

        if (_builder != null)
        {
            _builder.AddProduct(PRODUCT_ID_LIFETIME_HOME_ACCOUNT, ProductType.NonConsumable);

            UnityPurchasing.Initialize(this, _builder);
        }

        Debug.Log("Purchasing initialized");
    }

    /// <summary>
    /// From here on IsInitialized is true, and BuyProductID can start purchases.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("IAP - OnInitialize OK");
        _storeController = controller;
        _storeExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogError(string.Format("IAP - OnInitializeFailed, InitializationFailureReason: {0}", error));
        // Turning buying off here means Start will not try to initialize again.
        _buyEnabled = false;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.LogError(string.Format("IAP - OnPurchaseFailed for Product: {0}, PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        // Reports the store's reason with a null message and whatever email and password were last
        // entered.
        _purchaseCompleteCallback(false, failureReason, null, _email, _password);
    }

    //PURCHASE IS COMPLETED
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // Any other product id falls through to the ProductUnavailable branch below.
        if (String.Equals(args.purchasedProduct.definition.id, PRODUCT_ID_LIFETIME_HOME_ACCOUNT, StringComparison.Ordinal))
        {
            // The lookup is asynchronous, so the method returns Complete at once and the outcome
            // arrives later through these lambdas.
            ServicesManager.Instance.DataService.FetchTransaction(_transactionId, (Transaction transaction) =>
            {
                // The purchase was paid for but never tied to an account. The id is cached locally
                // and finishing is handed to the controller.
                if(string.IsNullOrEmpty(transaction.boundAccount)) //Never finished, fresh install or cleared local storage
                {
                    Debug.Log("IAP - Never finished, fresh install or cleared local storage");

                    UserSessionPrefs.SerializeTransaction(_transactionId);
                    _controller.FinishPurchaseLifetimeHomeAccount();
                }
                else //Restored, already bought and registered, ignore
                {
                    Debug.Log("IAP - Restored, already bought and registered, ignore");

                    // The transaction is already bound to an account, so the local pending
                    // transaction is cleared and the user is asked to log in with the bound user's
                    // email. If fetching that user fails, the email login panel opens and shows
                    // the server error.
                    UserSessionPrefs.CompleteTransaction();

                    ServicesManager.Instance.DataService.GetUserById(transaction.boundAccount, (User user) =>
                    {
                        _controller.PromptLogin(user.email);
                    },
                    (ServerError error) =>
                    {          
                        _controller.InstantiateEmailLoginPanel(_controller.EmailPasswordPanelPrefab, _controller.OverlayContainer, false);
                        _controller.CurrentPanel.GetComponent<EmailLoginPanel>().HandleServerError(error);
                    });
                }
            }, (ServerError fetchError) =>
            {
                // Only a NotFoundError counts as a brand-new purchase. Any other fetch error
                // closes the panel and reports Unknown with the server message.
                if (fetchError.error.type == "NotFoundError")
                {
                    Debug.Log("IAP - New purchase");

                    UserSessionPrefs.SerializeTransaction(_transactionId);

                    // The transaction is recorded on the server and cached locally before the
                    // register panel opens. If saving fails, the outcome is reported as Unknown
                    // with the save error message.
                    ServicesManager.Instance.DataService.SaveTransaction(null, _transactionId, null, (Transaction newTransaction) =>
                    {
                        InstantiateRegisterPanel(_registerPanelPrefab, _overlayContainer, string.Empty);
                    },
                    (ServerError saveError) =>
                    {
                        CloseRegisterPanel();
                        _purchaseCompleteCallback?.Invoke(false, PurchaseFailureReason.Unknown, saveError.message, _email, _password);
                    });
                }
                else
                {
                    CloseRegisterPanel();
                    _purchaseCompleteCallback?.Invoke(false, PurchaseFailureReason.Unknown, fetchError.message, _email, _password);
                }
            });
        }
        else
        {
            CloseRegisterPanel();
            _purchaseCompleteCallback(false, PurchaseFailureReason.ProductUnavailable, null, _email, _password);
        }

        // Complete tells Unity IAP the purchase has been processed, even though the server calls
        // above are still pending.
        return PurchaseProcessingResult.Complete;
    }

    #region PanelMethods

    /// <summary>
    /// Removes any panel the controller is showing and any earlier register panel. It then creates
    /// the new panel under the container and gives it this listener and the code.
    /// </summary>
    public void InstantiateRegisterPanel(GameObject panel, GameObject container, string code)
    {
        _controller.TryDestroyCurrentPanel();
        CloseRegisterPanel();

        GameObject panelObj = UnityEngine.Object.Instantiate(panel, container.transform, false);
        _currentRegisterPanel = panelObj.GetComponent<RegisterPanel>();
        _currentRegisterPanel.Init(this, code);
    }

    /// <summary>
    /// Does nothing when no panel is open, so every failure path can call it unconditionally.
    /// </summary>
    private void CloseRegisterPanel()
    {
        if (_currentRegisterPanel != null)
        {
            Destroy(_currentRegisterPanel.gameObject);
            _currentRegisterPanel = null;
        }
    }

    #endregion

    #region RegisterPanelListener

    /// <summary>
    /// Dismiss and back both report UserCancelled, with empty strings in place of the credentials.
    /// </summary>
    public void OnRegisterDismissClicked()
    {
        CloseRegisterPanel();

        _purchaseCompleteCallback(false, PurchaseFailureReason.UserCancelled, null, string.Empty, string.Empty);
    }

    public void OnRegisterBackClicked()
    {
        CloseRegisterPanel();

        _purchaseCompleteCallback(false, PurchaseFailureReason.UserCancelled, null, string.Empty, string.Empty);
    }

    /// <summary>
    /// A change to any field only asks the panel to check again whether it may continue; the text
    /// itself is not stored here.
    /// </summary>
    public void OnRegisterEmailInput(string s)
    {
        _currentRegisterPanel.TryContinue();
    }

    public void OnRegisterUsernameInput(string s)
    {
        _currentRegisterPanel.TryContinue();
    }

    public void OnRegisterPasswordInput(string s)
    {
        _currentRegisterPanel.TryContinue();
    }

    public void OnRegisterPasswordInputAgain(string s)
    {
        _currentRegisterPanel.TryContinue();
    }

    #endregion

    /// <summary>
    /// Stores the credentials, then registers the user. On success it closes the panel, clears the
    /// local pending transaction and reports success, then binds the transaction to the new user
    /// id. The bind result is only logged, so a failed bind does not change the success already
    /// reported. On failure the panel stays open and shows the server error.
    /// </summary>
    public void OnRegisterSubmit(string username, string email, string password, string code)
    {
        _username = username;
        _email = email;
        _password = password;

        ServicesManager.Instance.DataService.RegisterUser(_username, _email, _password, (User newUser) =>
        {
            CloseRegisterPanel();

            UserSessionPrefs.CompleteTransaction();

            _purchaseCompleteCallback(true, PurchaseFailureReason.Unknown, "Success", _email, _password);

            ServicesManager.Instance.DataService.BindTransaction(_transactionId, newUser._id, (Transaction transaction) =>
            {
                Debug.Log("IAP - Bound transaction successfully");
            },
            (ServerError bindError) =>
            {
                Debug.LogError("IAP - Bind transaction failed: " + bindError.message);
            });

        },
        (ServerError registerError) => 
        {
            Debug.LogError("IAP - Could not register user: " + registerError.message);
            _currentRegisterPanel.HandleServerError(registerError);
        });
    }

    #region Public Calls
    
    //Starts Purchase Process
    public void PurchaseLifetimeHomeAccount(Action<bool, PurchaseFailureReason, string, string, string> callback)
    {
        // A null callback is rejected here because every later outcome is reported through it.
        if(callback == null)
        {
            Debug.LogError("IAP - Cannot open purchase without callback!");
            return;
        }

        _purchaseCompleteCallback = callback;

        // An exception while starting the purchase is logged and reported as Unknown with null
        // credentials.
        try
        {
            BuyProductID(PRODUCT_ID_LIFETIME_HOME_ACCOUNT);
        }
        catch(Exception e)
        {
            Debug.Log(e);
            _purchaseCompleteCallback(false, PurchaseFailureReason.Unknown, null, null, null);
        }
    }

    //Continue Purchase If Failed
    public void FinishPurchaseLifetimeHomeAccount(Action<bool, PurchaseFailureReason, string, string, string> callback)
    {
        if (callback == null)
        {
            Debug.LogError("IAP - Cannot open purchase without callback!");
            return;
        }

        _purchaseCompleteCallback = callback;

        // When no id is held in memory, the one cached by UserSessionPrefs is used so an
        // unfinished purchase can be retried.
        if (string.IsNullOrEmpty(_transactionId)) //Check for saved transaction in cache for retrys
        {
            _transactionId = UserSessionPrefs.GetTransactionID();
        }

        InstantiateRegisterPanel(_registerPanelPrefab, _overlayContainer, string.Empty);
    }
    #endregion

    #region Private Calls

    /// <summary>
    /// When the store is not initialized it reports Unknown, and when the product is missing or not
    /// purchasable it reports ProductUnavailable; each of these failures also closes the register
    /// panel. On success it only starts the store flow, and the result comes back through
    /// ProcessPurchase or OnPurchaseFailed.
    /// </summary>
    private void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            UnityEngine.Purchasing.Product product = _storeController.products.WithID(productId);
            if (product != null)
            {
                if (product.availableToPurchase)
                {
                    _storeController.InitiatePurchase(product);
                }
                else
                {
                    Debug.LogError("IAP - Product: " + productId + " is not available for purchase");
                    CloseRegisterPanel();
                    _purchaseCompleteCallback(false, PurchaseFailureReason.ProductUnavailable, null, _email, _password);
                }
            }
            else
            {
                Debug.LogError("IAP - Product: " + productId + " was not found");
                CloseRegisterPanel();
                _purchaseCompleteCallback(false, PurchaseFailureReason.ProductUnavailable, null, _email, _password);
            }
        }
        else
        {
            Debug.LogError("IAP - Cannot buy product " + productId + " because IAP is not initialized");
            CloseRegisterPanel();
            _purchaseCompleteCallback(false, PurchaseFailureReason.Unknown, null, _email, _password);
        }
    }

    #endregion
}
