/*
 * Drives the army management screen and keeps the player's inventory in sync with the server.
 * Start sets the camera vanishing point, subscribes to authentication changes and socket frames,
 * and switches the socket on, or off while the tutorial shows. It then either requests stats and
 * inventory or starts the authentication flow. Each accepted TickManager change (add, remove,
 * upgrade or level a unit, add a chest, equip, unequip or sell a gem) triggers a fresh inventory
 * and stats request. The inventory reply is stored in the static Inventory, pushed to the
 * inventory manager, and announced through InventoryChanged.
 */
using UnityEngine;

public class ArmyManagement : MonoBehaviour {
	public static ArmyManagement Instance;
	public static TickApi.RetrieveInventoryResponse Inventory;

	public delegate void InventoryChangedDelegate();
	public delegate void AbilityClickedDelegate(TickShared.ClientAbilityStats ability);
	public event AbilityClickedDelegate AbilityClicked;

	private static readonly Vector2 kCameraVanishingPoint = new Vector2(0.06f, 0f);

	private bool _hasStarted;
	private event InventoryChangedDelegate _inventoryChanged;

	/// <summary>
	/// Static facade over the instance event, so it dereferences Instance and needs Awake to have
	/// run first. Handlers live on the current instance, so an instance created later starts with
	/// no subscribers.
	/// </summary>
	public static event InventoryChangedDelegate InventoryChanged {
		add { Instance._inventoryChanged += value; }
		remove { Instance._inventoryChanged -= value; }
	}

	public bool HasStarted {
		get { return _hasStarted; }
	}

	public void RaiseAbilityClicked(TickShared.ClientAbilityStats ability) {
		if (AbilityClicked != null) {
			AbilityClicked(ability);
		}
	}

	/// <summary>
	/// Instance is assigned here, before any Start runs, so other components can subscribe to
	/// InventoryChanged from their own Start.
	/// </summary>
	protected virtual void Awake() {
		_hasStarted = false;
		Instance = this;
	}

	protected virtual void Start() {
		Utility.SetVanishingPoint(Camera.main, kCameraVanishingPoint);
		_hasStarted = true;

		AuthenticationManager.AuthenticationChanged += HandleAuthenticationChanged;
		GameSocket.FrameReceived += HandleFrameReceived;
		// While the tutorial is showing, the socket is deactivated, so no server frames reach
		// HandleFrameReceived.
		if (SceneManager.IsShowingTutorial) {
			GameSocket.Deactivate();
		} else {
			GameSocket.Activate();
		}
		if (AuthenticationManager.IsAuthenticated) {
			AuthenticationManager.Instance.PostUserAuth(false);
			RequestArmyManagementData();
		} else {
			AuthenticationManager.Instance.AuthenticationFlow(false);
		}

		UICamera.allowMultiTouch = false;
		ClientVersion.CheckForcedUpdate();

		Analytics.SendEvent("Manage Army");
	}

	protected virtual void OnDestroy() {
		GameSocket.FrameReceived -= HandleFrameReceived;
		AuthenticationManager.AuthenticationChanged -= HandleAuthenticationChanged;
	}

	private void HandleFrameReceived(TickApi.ServerOutbound frame) {
		if (frame.ApiModule == TickApi.ServerOutbound.ApiModuleEnum.TickManager) {
			bool accepted = false;
			// RetrieveInventory and RetrieveStats leave accepted false. Without that, each
			// inventory reply would send two more requests and loop forever.
			switch (frame.TickManager.Response) {
				case TickApi.TickManagerResponse.ResponseEnum.AddUnit:
					accepted = frame.TickManager.AddUnit.Result;
					break;
				case TickApi.TickManagerResponse.ResponseEnum.RemoveUnit:
					accepted = frame.TickManager.RemoveUnit.Result;
					break;
				case TickApi.TickManagerResponse.ResponseEnum.UpgradeUnit:
					accepted = frame.TickManager.UpgradeUnit.Result;
					break;
				case TickApi.TickManagerResponse.ResponseEnum.LevelUnit:
					accepted = frame.TickManager.LevelUnit.Result;
					break;
				case TickApi.TickManagerResponse.ResponseEnum.RetrieveInventory:
					UpdateInventory(frame.TickManager.RetrieveInventory);
					break;
				case TickApi.TickManagerResponse.ResponseEnum.RetrieveStats:
					break;
				case TickApi.TickManagerResponse.ResponseEnum.AddChest:
					accepted = frame.TickManager.AddChest.Result;
					break;
				case TickApi.TickManagerResponse.ResponseEnum.EquipGem:
					accepted = frame.TickManager.EquipGem.Result;
					break;
				case TickApi.TickManagerResponse.ResponseEnum.UnequipGem:
					accepted = frame.TickManager.UnequipGem.Result;
					break;
				case TickApi.TickManagerResponse.ResponseEnum.SellGem:
					accepted = frame.TickManager.SellGem.Result;
					break;
			}
			// A rejected change sends nothing, so the last received inventory stays current.
			if (accepted) {
				GameSocket.Send(RequestFactory.CreateManagerRequest(TickApi.TickManager.FunctionEnum.RetrieveInventory));
				GameSocket.Send(RequestFactory.CreateManagerRequest(TickApi.TickManager.FunctionEnum.RetrieveStats));
			}
		}
	}

	private void UpdateInventory(TickApi.RetrieveInventoryResponse retrieveInventoryResponse) {
		Inventory = retrieveInventoryResponse;
		// The relic count is persisted as the number of gems in the reply, for example 4 gems
		// gives RelicsOwned = 4.
		Preferences.RelicsOwned = retrieveInventoryResponse.Gems.Count;
		ArmyManagementInventoryManager.Instance.UpdateUnits(retrieveInventoryResponse.Units);
		if (_inventoryChanged != null) {
			_inventoryChanged();
		}
	}

	private void RequestArmyManagementData() {
		GameSocket.Send(RequestFactory.CreateManagerRequest(TickApi.TickManager.FunctionEnum.RetrieveStats));
		GameSocket.Send(RequestFactory.CreateManagerRequest(TickApi.TickManager.FunctionEnum.RetrieveInventory));
	}

	/// <summary>
	/// A successful re-login re-requests both data sets. Logging out requests nothing.
	/// </summary>
	private void HandleAuthenticationChanged(bool isAuthenticated) {
		if (isAuthenticated) {
			RequestArmyManagementData();
		}
	}
}
