/*
 * Shows one store chest as a 3D model and reveals its gems one at a time. Create fills the labels
 * from the chest config and builds a separate 3D root with its own camera, which Update fits to
 * _cameraRect each frame while fading the chest in or out. With no gems, a click buys the chest
 * with QP over GameSocket: a successful AddChest reply stores the gems and starts the reveal, and
 * a failed one shows a toast. With gems, each click runs ShowGem for the next gem, and after the
 * last gem the page closes.
 */
using System.Collections;
using System.Collections.Generic;
using TickApi;
using UnityEngine;

public class ChestPage : OverlayPage
{
  private const string kPrefabPath = "UI/Overlays/StorePages/ChestPage";
  private const string kChest3dRootPrefabPath = "UI/Overlays/StorePages/Chest3dRoot";
  private const string kChestOpenEffectPrefabPath = "Chests/ChestOpenEffect";

  private const string kDefaultChestModel = "chest_1";

  private const float kChestAnimationDuration = 1.0f;

  [SerializeField] private UIWidget _cameraRect;
  [SerializeField] private GameObject _chestDisplay;
  [SerializeField] private GameObject _gemDisplay;
  [SerializeField] private UILabel _nameLabel;
  [SerializeField] private UILabel _descriptionLabel;
  [SerializeField] private UILabel _wonLabel;
  [SerializeField] private UILabel _gemDescriptionLabel;
  [SerializeField] private UILabel _gemProgressLabel;
  [SerializeField] private GameObject _buyButton;
  [SerializeField] private GemImage _gemImage;
  [SerializeField] private UILabel _gemNameLabel;
  [SerializeField] private UILabel _rarityLabel;

  /// <summary>
  /// Key into PricingUpgradeConf for name, description, model, sound and price.
  /// </summary>
  private string _chestName;
  /// <summary>
  /// Null until the chest is won; passing gems to Create or a successful AddChest reply switches
  /// clicks from buying to revealing.
  /// </summary>
  private List<TickApi.Gem> _gems;
  /// <summary>
  /// -1 means the chest is still closed; otherwise it is the position in _gems of the gem now on
  /// screen.
  /// </summary>
  private int _gemIndex;

  /// <summary>
  /// Set when an AddChest request is sent and cleared only on a failed reply, so a second purchase
  /// cannot be sent while one is outstanding or after one succeeds.
  /// </summary>
  private bool _pendingRequest;

  private bool _showingGem;

  private GameObject _chest3dRoot;
  private GameObject _chest;
  private Renderer[] _chestRenderers;
  private Camera _chestCamera;

  /// <summary>
  /// Alpha of the 3D chest, from 0 to 1.
  /// </summary>
  private float _chestAlpha;

  public static ChestPage Create(string chestName, List<Gem> gems = null)
  {
    GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
    ChestPage result = (Instantiate(prefab) as GameObject).GetComponent<ChestPage>();

    result._chestName = chestName;
    result._gems = gems;

    // A non-null gem list means the chest was already won, so the won label shows and the button
    // reads continue instead of a price.
    bool wonChest = (gems != null);
    result._wonLabel.gameObject.SetActive(wonChest);

    // With no config entry, the labels and button text keep their prefab values and the model
    // falls back to kDefaultChestModel.
    Dictionary<string, object> chest = PricingUpgradeConf.GetStoreChest(chestName);
    if (chest != null)
    {
      if (chest.ContainsKey("name"))
      {
        result._nameLabel.SetFormat(chest["name"] as string);
      }
      if (chest.ContainsKey("description"))
      {
        result._descriptionLabel.SetFormat(chest["description"] as string);
      }

      if (wonChest)
      {
        result._buyButton.GetComponentInChildren<UILabel>().SetFormat("chest_page_continue");
      }
      else
      {
        result._buyButton.GetComponentInChildren<UILabel>().SetFormat("{0}{1}", "[qp_icon]", PricingUpgradeConf.QpPriceOfChest(chestName));
      }
    }

    result._gemIndex = -1;

    // create the 3d environment
    GameObject chest3dRootPrefab = Resources.Load(kChest3dRootPrefabPath) as GameObject;
    // The 3D root is a separate object rather than a child of the page, which is why OnDestroy
    // destroys it explicitly.
    result._chest3dRoot = Instantiate(chest3dRootPrefab) as GameObject;

    result._chestCamera = result._chest3dRoot.GetComponentInChildren<Camera>();

    string model = kDefaultChestModel;
    if (chest != null && chest.ContainsKey("model"))
    {
      model = chest["model"] as string;
    }

    GameObject chestPrefab = Resources.Load("Chests/" + model) as GameObject;

    result._chest = Instantiate(chestPrefab) as GameObject;
    result._chest.transform.parent = result._chest3dRoot.transform;
    result._chest.transform.localPosition = Vector3.zero;
    result._chest.transform.forward = new Vector3(0f, 0f, -1f);

    result._chestRenderers = result._chest.GetComponentsInChildren<Renderer>();
    foreach (Renderer item in result._chestRenderers)
    {
      // The chest starts fully transparent, and Update fades it in.
      item.material.SetColor("_Color", new Color(1f, 1f, 1f, 0f));
    }

    return result;
  }

  protected virtual void Awake()
  {
    _chestAlpha = 0f;
  }

  protected virtual void Start()
  {
    UIEventListener.Get(_buyButton).onClick += HandleOnClick;
    GameSocket.FrameReceived += HandleFrameReceived;
  }

  protected virtual void OnDestroy()
  {
    UIEventListener.Get(_buyButton).onClick -= HandleOnClick;
    GameSocket.FrameReceived -= HandleFrameReceived;
    Destroy(_chest3dRoot);
  }

  protected virtual void OnDisable()
  {
    // Deactivation stops a reveal in progress, so the next click may start one again.
    _showingGem = false;
  }

  protected virtual void Update()
  {
    Coords.SetCameraViewportRect(_chestCamera, _cameraRect);

    bool isFadingIn = _gemIndex == -1 && IsActive;
    // The frame time is capped at 0.05 s, so one long frame moves the alpha by at most 0.05 /
    // kFadeDuration. For example, if kFadeDuration is 0.5, a 0.2 s frame still changes the alpha
    // by only 0.1.
    float delta = Mathf.Min(Time.deltaTime, 0.05f) / kFadeDuration;
    // The chest fades in while it is unopened and the page is active, and fades out once the first
    // gem is taken or the page goes inactive.
    delta *= isFadingIn ? 1f : -1f;
    _chestAlpha = Mathf.Clamp01(_chestAlpha + delta);

    foreach (Renderer renderer in _chestRenderers)
    {
      renderer.material.SetColor("_Color", new Color(1f, 1f, 1f, _chestAlpha));
      renderer.material.SetFloat("_Alpha", 1f);
    }
  }

  private void HandleOnClick(GameObject clickedObject)
  {
    // Once gems exist, either from Create or from a bought chest, every click advances the reveal
    // and never buys again.
    if (_gems != null || _gemIndex >= 0)
    {
      TransitionToNextGem();
    }
    else if (!_pendingRequest)
    {
      int qp = PricingUpgradeConf.QpPriceOfChest(_chestName);

      // The balance is checked on the client before sending. For example, a balance of 80 against
      // a price of 100 gives -20, which opens the purchase page instead. The server can still
      // refuse with Unaffordable.
      if (Preferences.Qp - qp < 0)
      {
        LobbyTopBar.ShowIapPage("Chest not enough qp");
      }
      else
      {
        _pendingRequest = true;

        ServerInbound request = RequestFactory.CreateManagerRequest(TickApi.TickManager.FunctionEnum.AddChest);
        request.TickManager.AddChest.Currency = TickApi.CurrencyEnum.Qp;
        request.TickManager.AddChest.ChestId = _chestName;
        GameSocket.Send(request);
      }
    }
  }

  private void TransitionToNextGem()
  {
    // A purchase still waiting for its reply has no gems, so its clicks do nothing here.
    if (_gems == null || _showingGem)
    {
      return;
    }

    // Clicks are ignored while a reveal is in progress, so each reveal runs to completion before
    // the next one starts.
    if (_gemIndex < _gems.Count - 1)
    {
      StartCoroutine("ShowGem");
    }
    else if (SceneManager.CurrentScene == SceneManager.Scene.MainGame)
    {
      EndGamePopup.Instance.TransitionToScoreScreen();
    }
    else
    {
      OverlayManager.PopOverlay();
    }
  }

  private void ShowGemAtIndex(int index)
  {
    Gem gem = _gems[index];

    // The progress label reads _gemIndex rather than index; both are equal because ShowGem passes
    // _gemIndex.
    _gemProgressLabel.SetFormat("chest_page_gem_progress", _gemIndex + 1, _gems.Count);

    _buyButton.GetComponentInChildren<UILabel>().SetFormat("chest_page_continue");

    _gemImage.Set(gem);

    _gemNameLabel.SetFormat(GemData.GetNameOfGem(gem));
    _rarityLabel.SetFormat(GemData.GetTypeOfGem(gem).Name);
    _gemDescriptionLabel.SetFormat("{0}\n{1}",
                                   GemData.GetAttributeOfGem(gem, "prefix").Description(gem.Type),
                                   GemData.GetAttributeOfGem(gem, "suffix").Description(gem.Type));

    AudioManager.PlaySound("Audio/UI/Relics/sfx_ui_relic_" + gem.Type);
  }

  private IEnumerator ShowGem()
  {
    _showingGem = true;
    // Only the first reveal plays the chest sound, opening animation and effect, then waits for
    // the animation before any fading.
    if (_gemIndex == -1)
    {
      Dictionary<string, object> chest = PricingUpgradeConf.GetStoreChest(_chestName);
      if (chest != null && chest.ContainsKey("sfx"))
      {
        AudioManager.PlaySound("Audio/UI/Chests/sfx_ui_" + chest["sfx"]);
      }

      _chest.animation.Play();

      GameObject effectPrefab = Resources.Load(kChestOpenEffectPrefabPath) as GameObject;
      GameObject effect = Instantiate(effectPrefab) as GameObject;
      effect.transform.parent = _chest3dRoot.transform;
      effect.transform.localPosition = Vector3.zero;
      effect.transform.forward = new Vector3(0f, 0f, -1f);

      yield return new WaitForSeconds(kChestAnimationDuration);
    }

    // The object faded out is the chest panel on the first reveal and the previous gem on every
    // later one.
    GameObject activeObject = _gemIndex < 0 ? _chestDisplay : _gemDisplay;

    Hashtable fadeOutHash = new Hashtable();
    fadeOutHash.Add("alpha", 0f);
    fadeOutHash.Add("time", kFadeDuration);
    iTween.FadeTo(activeObject, fadeOutHash);

    // The index moves before the wait, so Update's fade-out of the 3D chest starts together with
    // the panel fade.
    _gemIndex++;

    yield return new WaitForSeconds(kFadeDuration);

    activeObject.SetActive(false);
    ShowGemAtIndex(_gemIndex);
    _gemDisplay.SetActive(true);

    Hashtable fadeInHash = new Hashtable();
    fadeInHash.Add("alpha", 1f);
    fadeInHash.Add("time", kFadeDuration);
    iTween.FadeTo(_gemDisplay, fadeInHash);
    // The flag clears as soon as the fade-in starts, so the next click can begin the next reveal
    // while this gem is still fading in.
    _showingGem = false;
  }

  private void HandleFrameReceived(ServerOutbound frame)
  {
    // Every frame from the socket arrives here; only AddChest replies are handled.
    if (frame.ApiModule == TickApi.ServerOutbound.ApiModuleEnum.TickManager &&
      frame.TickManager.Response == TickApi.TickManagerResponse.ResponseEnum.AddChest)
    {
      if (frame.TickManager.AddChest.Result)
      {
        // _pendingRequest stays true on success, so HandleOnClick never sends a second purchase
        // from this page.
        _gems = frame.TickManager.AddChest.Gems;
        TransitionToNextGem();

        Dictionary<string, object> properties = new Dictionary<string, object>();
        properties["chest_name"] = _chestName;
        properties["price"] = PricingUpgradeConf.QpPriceOfChest(_chestName);
        // The reported balance is the current Qp minus the chest price.
        properties["qp_balance"] = Preferences.Qp - PricingUpgradeConf.QpPriceOfChest(_chestName);

        Analytics.SendEvent("Store: Buy Chest Success", properties);
      }
      else
      {
        // Clearing the flag lets the player try buying again after the toast.
        _pendingRequest = false;

        // Each known error code has its own toast message; any other code shows the generic chest
        // error.
        switch (frame.TickManager.AddChest.Error)
        {
          case AddChestResponse.ErrorEnum.MaxGems:
            {
              ToastManager.ShowMessage("notification_error_img", "toast_add_chest_max_gems");
              break;
            }
          case AddChestResponse.ErrorEnum.NotPurchasable:
            {
              ToastManager.ShowMessage("notification_error_img", "toast_add_chest_not_purchasable");
              break;
            }
          case AddChestResponse.ErrorEnum.Unaffordable:
            {
              ToastManager.ShowMessage("notification_error_img", "toast_add_chest_unaffordable");
              break;
            }
          default:
            {
              ToastManager.ShowMessage("notification_error_img", "toast_add_chest_error");
              break;
            }
        }
      }
    }
  }
}
