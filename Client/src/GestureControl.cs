using UnityEngine;

[RequireComponent(typeof(UIController))]
[RequireComponent(typeof(GestureManager))]
public class GestureControl : MonoBehaviour
{
	#region Constants

	private const float panWaitThreshold = 0.1f;
	private const float panMovementThreshold = 20.0f;


	#endregion

	#region Public Delegates and Events

	public delegate void UnitTappedDelegate( Attributes unit );
	public delegate void ScreenTappedDelegate();

	/// <summary>
	/// Subscribing goes through the single instance, so listeners can only be added after Awake has
	/// set _instance.
	/// </summary>
	public static event UnitTappedDelegate UnitTapped
	{
		add
		{
			_instance._unitTapped += value;
		}
		remove
		{
			_instance._unitTapped -= value;
		}
	}

	public static event ScreenTappedDelegate ScreenTapped
	{
		add
		{
			_instance._screenTapped += value;
		}
		remove
		{
			_instance._screenTapped -= value;
		}
	}

	#endregion

	#region Public Instance Variables

	public LayerMask TileLayer, CharacterLayer;

	#endregion

	#region Public Static Methods

	/// <summary>
	/// Disables gesture control
	/// </summary>
	public static void Disable()
	{
		_instance._active = false;
	}

	/// <summary>
	/// Enables gesture control
	/// </summary>
	public static void Enable()
	{
		_instance._active = true;
	}

	#endregion

	#region Protected Instance Methods

	private void Awake()
	{
		_instance = this;
		_active = true;
		panning = false;
		gestureManager = GetComponent<GestureManager>();
		uiController = GetComponent<UIController>();

		twoFingerGesture = new TwoFingerGesture();
		twoFingerGesture.FirstFingerMoveThreshold = 0.0f;
		twoFingerGesture.FirstFingerWaitTime = 0.0f;
		gestureManager.AddGesture(twoFingerGesture);
		twoFingerGesture.TouchBegan += HandleTwoFingerBegan;
		twoFingerGesture.TouchMoved += HandleTwoFingerMoved;
		twoFingerGesture.TouchEnded += HandleTwoFingerEnded;
	}

	private void Start()
	{
		thisCamera = Camera.main;
		cameraController = thisCamera.GetComponent<CameraController>();
	}

	#endregion

	#region Event Handlers for Gestures

	private void HandleTwoFingerBegan(TwoFingerGesture gesture)
	{

		if (!_active)
		{
			return;
		}

		// Only a single-finger touch can start selection or panning; a second finger arriving
		// later is handled in Moved.
		if (gesture.Touches.Count != 1)
		{
			return;
		}

		beganOnPotentialTile = false;

		Attributes unit = null;
		Tile tile = null;
		Raycast(gesture.Midpoint, out tile, out unit);

		if (unit != null && _unitTapped != null)
		{
			_unitTapped.Invoke(unit);
		}

		Ability selectedAbility = uiController.SelectedAbility;

		if (selectedAbility == null)
		{
			// We pan the camera if the player tap wasn't selectable
			// or the game hasn't started yet
			bool shouldPan =
				(unit == null ||
				 unit == uiController.SelectedAttributes ||
				 !GameModel.Instance.IsStarted ||
				 !unit.IsSelectable);

			if (shouldPan)
			{
				StartPanning();
			}
		}
		else
		{
			if (tile != null)
			{
				// We will allow the gesture to be interpreted as a camera pan
				// if it was not made on a valid target tile.
				beganOnPotentialTile =
					selectedAbility.PotentialTargetTiles.Contains(tile.Position) ||
					uiController.SelectedAttributes.TilePosition == tile.Position;

				if (beganOnPotentialTile)
				{
					// Update the tile overlay for a press & hold (keeps the flashy targeting overlay going
					// if the player stops moving the gesture)
					GameModel.Instance.ThisTileOverlayManager.UpdateTileOverlays(tile);

					// also play the ability selected sound
					AudioManager.PlaySound("Audio/UI/sfx_ui_bat_ab_click");
				}
			}
			else
			{
				StartPanning();
			}
		}
	}

	private void HandleTwoFingerMoved(TwoFingerGesture gesture)
	{
		if (!_active)
		{
			return;
		}


		if (panning)
		{
			Vector2 start = gesture.PreviousMidpoint;
			Vector2 end = gesture.Midpoint;
			if (start != end)
			{
				cameraController.Pan(start, end);
			}
			float percentChange = gesture.DistancePercentChange;
			// A ratio of 1.0 means the two fingers kept the same spacing, so no zoom is applied.
			if (percentChange != 1.0f)
			{
				cameraController.Zoom(percentChange, end);
			}
			float angleChange = gesture.AngleChange;
			if (angleChange != 0.0f)
			{
				cameraController.Rotate(angleChange, end);
			}
			// Runs after pan, zoom and rotate so the combined result is clamped once.
			cameraController.RestrictPanning();
		}
		else
		{
			if (uiController.SelectedAbility == null || !beganOnPotentialTile)
			{
				// Start panning if finger has moved far enough - not over a selected character
				if (gesture.Touches[0].Finger.DistanceFromStart > panMovementThreshold)
				{
					StartPanning();
				}
			}
			else
			{
				if (UI.IsForMobile)
				{
					// Start panning if finger has moved far enough - no need to use tile overlays on mobile
					// because it is hard to specifically target tiles on mobile as it is.
					if (gesture.Touches[0].Finger.DistanceFromStart > panMovementThreshold)
					{
						StartPanning();
					}
				}
				else
				{
					// Check what tile is under the finger and update the tile highlights accordingly
					Attributes unit = null;
					Tile tile = null;
					Raycast(gesture.Midpoint, out tile, out unit);
					GameModel.Instance.ThisTileOverlayManager.UpdateTileOverlays(tile);
				}
			}
		}
	}

	private void HandleTwoFingerEnded(TwoFingerGesture gesture)
	{
		// Screen taps are reported even while gestures are disabled.
		if (_screenTapped != null)
		{
			_screenTapped.Invoke();
		}

		if (!_active)
		{
			return;
		}

		if (panning)
		{
			EndPanning();

			// If the character is selected but the gesture was too small (not a pan), then that actually
			// means we wanted to deselect
			if (Time.time - gesture.Touches[0].Finger.StartTime < panWaitThreshold
				|| gesture.Touches[0].Finger.DistanceFromStart < panMovementThreshold)
			{
				uiController.SelectedCharacter = null;
			}

			cameraController.SnapUpdate();
		}
		else
		{
			// Character selection on tap if no target selected
			if (uiController.SelectedAbility == null)
			{
				Attributes unit = null;
				Tile tile = null;
				Raycast(gesture.Midpoint, out tile, out unit);


				if (unit != null && GameModel.Instance.IsStarted && unit.IsSelectable)
				{
					uiController.SelectedCharacter = unit.gameObject;
					AudioManager.PlaySound("Audio/UI/sfx_ui_bat_char_sel");
				}
				else
				{
					uiController.SelectedCharacter = null;
				}
			}
			else //Target selection on tap if a character is selected
			{
				bool targeted = TryUseAbility(gesture.Midpoint);

				if (!targeted)
				{
					AudioManager.PlaySound("Audio/UI/sfx_ui_bat_ab_invalid");
				}

				GameModel.Instance.ThisTileOverlayManager.UpdateTileOverlays(null);
			}
		}

		beganOnPotentialTile = false;
	}

	#endregion

	#region Private Static Variables

	private static GestureControl _instance = null;

	#endregion

	#region Private Instance Variables

	private Camera thisCamera;
	private CameraController cameraController;

	private GestureManager gestureManager;
	private TwoFingerGesture twoFingerGesture;
	private UIController uiController;

	private bool panning, beganOnPotentialTile;

	private bool _active;

	#endregion

	#region Private Instance Methods

	private void StartPanning()
	{
		panning = true;

		// Stops any camera tween named "cameratween" so it does not fight the pan.
		iTween.StopByName(cameraController.gameObject, "cameratween");

		if (GameModel.Instance != null)
		{
			GameModel.Instance.ThisTileOverlayManager.UpdateTileOverlays(null);
		}
	}

	private void EndPanning()
	{
		panning = false;
	}

	/// <summary>
	/// Updates the target finder, and tries to use the selected ability on a target. If no ability is selected,
	/// returns false. Otherwise, returns whether the ability will have an effect.
	/// </summary>
	/// <param name="touchLocation">The touch location.</param>
	/// <returns>Whether the ability will have an effect</returns>
	private bool TryUseAbility(Vector2 touchLocation)
	{
		bool targetable = false;
		TickShared.Targetability.TargetResult result = 0;

		Tile tile = null;

		if (uiController.SelectedAbility != null)
		{
			Attributes unitHit = null;
			Raycast(touchLocation, out tile, out unitHit);

			if (tile != null)
			{
				targetable = uiController.UseSelectedAbility(tile.Position, out result);
			}
		}

		// The selection is cleared after a use, after a dead or empty target result, or when the
		// tap lands on the caster's own tile. result keeps its zero value when nothing was hit.
		if (targetable || 
			result == TickShared.Targetability.TargetResult.DeadTarget || 
			result == TickShared.Targetability.TargetResult.None ||
			uiController.SelectedAttributes.Tile == tile)
		{
			uiController.SelectedCharacter = null;
		}

		return targetable;
	}

	private void Raycast(Vector2 touchLocation, out Tile tile, out Attributes unit)
	{
		Ray ray = thisCamera.ScreenPointToRay(touchLocation);
		tile = null;
		unit = null;

		RaycastHit rayHit;
		// Units are found only through the tile under the ray; CharacterLayer is not used here.
		if (Physics.Raycast(ray, out rayHit, float.PositiveInfinity, TileLayer))
		{
			tile = rayHit.collider.GetComponent<Tile>();
			if (tile != null)
			{
				unit = tile.OccupyingUnit;
			}
		}
	}

	#endregion


	private void Update()
	{

	}

	#region Private Events


	private event UnitTappedDelegate _unitTapped;
	private event ScreenTappedDelegate _screenTapped;

	#endregion

}
