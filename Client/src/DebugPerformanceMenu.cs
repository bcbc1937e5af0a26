/*
 * Debug overlay page of nine buttons that switch rendering and HUD features on and off. Start and
 * OnDestroy attach and detach one click handler on all nine buttons. The handler flips the
 * matching Preferences flag, or, for blend weights, advances the QualitySettings value. Update
 * rewrites every label each frame from the current settings, so a label also reflects a change
 * made anywhere else.
 */
using System;

using UnityEngine;

public class DebugPerformanceMenu : OverlayPage
{
	/// <summary>
	/// Each button's label text from the prefab is replaced by Update with the current state of its
	/// setting.
	/// </summary>
	[SerializeField] private GameObject _unitUiButton;
	[SerializeField] private GameObject _topBarButton;
	[SerializeField] private GameObject _sideHudButton;
	[SerializeField] private GameObject _visualFxButton;
	[SerializeField] private GameObject _unitRenderingButton;
	[SerializeField] private GameObject _environmentButton;
	[SerializeField] private GameObject _blendWeightsButton;
	[SerializeField] private GameObject _fpsDisplayButton;
	[SerializeField] private GameObject _performanceTestButton;


	//--- Overridable Functions ---
	protected virtual void Start()
	{
		// All nine buttons share one handler, so adding a button needs a subscription here, a
		// matching removal in OnDestroy and a branch in HandleOnClick.
		UIEventListener.Get(_unitUiButton).onClick += HandleOnClick;
		UIEventListener.Get(_topBarButton).onClick += HandleOnClick;
		UIEventListener.Get(_sideHudButton).onClick += HandleOnClick;
		UIEventListener.Get(_visualFxButton).onClick += HandleOnClick;
		UIEventListener.Get(_unitRenderingButton).onClick += HandleOnClick;
		UIEventListener.Get(_environmentButton).onClick += HandleOnClick;
		UIEventListener.Get(_blendWeightsButton).onClick += HandleOnClick;
		UIEventListener.Get(_fpsDisplayButton).onClick += HandleOnClick;
		UIEventListener.Get(_performanceTestButton).onClick += HandleOnClick;
	}

	protected virtual void Update()
	{
		// GetComponentInChildren returns the first UILabel on the button or its children, so only
		// that label is updated if a button has several.
		_unitUiButton.GetComponentInChildren<UILabel>().text = "Unit UI: " + ( Preferences.UnitUiEnabled ? "Enabled" : "Disabled" );
		_topBarButton.GetComponentInChildren<UILabel>().text = "MGV Top Bar: " + ( Preferences.MainGameTopBarEnabled ? "Enabled" : "Disabled" );
		_sideHudButton.GetComponentInChildren<UILabel>().text = "MGV Side Hud: " + ( Preferences.MainGameSideHudEnabled ? "Enabled" : "Disabled" );

		_visualFxButton.GetComponentInChildren<UILabel>().text = "Visual FX: " + ( Preferences.VisualFxEnabled ? "Enabled" : "Disabled" );
		_unitRenderingButton.GetComponentInChildren<UILabel>().text = "Unit Rendering: " + ( Preferences.UnitRenderingEnabled ? "Enabled" : "Disabled" );
		_environmentButton.GetComponentInChildren<UILabel>().text = "Environment: " + ( Preferences.EnvironmentEnabled ? "Enabled" : "Disabled" );
		// Shows the enum value's name, such as TwoBones, instead of Enabled or Disabled.
		_blendWeightsButton.GetComponentInChildren<UILabel>().text = "Blend Weights: " + QualitySettings.blendWeights;
		_fpsDisplayButton.GetComponentInChildren<UILabel>().text = "FPS Display: " + ( Preferences.FpsDisplayEnabled ? "Enabled" : "Disabled" );
		_performanceTestButton.GetComponentInChildren<UILabel>().text = "Performance Test: " + ( Preferences.PerformanceTestEnabled ? "Enabled" : "Disabled" );
	}

	/// <summary>
	/// Must remove exactly the handlers Start added; a button left out would keep calling a handler
	/// on this destroyed page.
	/// </summary>
	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_unitUiButton).onClick -= HandleOnClick;
		UIEventListener.Get(_topBarButton).onClick -= HandleOnClick;
		UIEventListener.Get(_sideHudButton).onClick -= HandleOnClick;
		UIEventListener.Get(_visualFxButton).onClick -= HandleOnClick;
		UIEventListener.Get(_unitRenderingButton).onClick -= HandleOnClick;
		UIEventListener.Get(_environmentButton).onClick -= HandleOnClick;
		UIEventListener.Get(_blendWeightsButton).onClick -= HandleOnClick;
		UIEventListener.Get(_fpsDisplayButton).onClick -= HandleOnClick;
		UIEventListener.Get(_performanceTestButton).onClick -= HandleOnClick;
	}


	//--- Private Functions ---
	private void HandleOnClick( GameObject clickedObject )
	{
		// The checks compare object references, so each field must point at its own GameObject. If
		// two fields shared one, only the earlier branch would run.
		if ( clickedObject == _unitUiButton )
		{
			// Each toggle only writes Preferences; the new state appears in the label on the next
			// Update.
			Preferences.UnitUiEnabled = !Preferences.UnitUiEnabled;
		}
		else if ( clickedObject == _topBarButton )
		{
			Preferences.MainGameTopBarEnabled = !Preferences.MainGameTopBarEnabled;
		}
		else if ( clickedObject == _sideHudButton )
		{
			Preferences.MainGameSideHudEnabled = !Preferences.MainGameSideHudEnabled;
		}
		else if ( clickedObject == _visualFxButton )
		{
			Preferences.VisualFxEnabled = !Preferences.VisualFxEnabled;
		}
		else if ( clickedObject == _unitRenderingButton )
		{
			Preferences.UnitRenderingEnabled = !Preferences.UnitRenderingEnabled;
		}
		else if ( clickedObject == _environmentButton )
		{
			Preferences.EnvironmentEnabled = !Preferences.EnvironmentEnabled;
		}
		else if ( clickedObject == _blendWeightsButton )
		{
			// Cycles OneBone to TwoBones to FourBones and back to OneBone, one step per click.
			switch ( QualitySettings.blendWeights )
			{
				case BlendWeights.OneBone: QualitySettings.blendWeights = BlendWeights.TwoBones; break;
				case BlendWeights.TwoBones: QualitySettings.blendWeights = BlendWeights.FourBones; break;
				case BlendWeights.FourBones: QualitySettings.blendWeights = BlendWeights.OneBone; break;
			}
		}
		else if ( clickedObject == _fpsDisplayButton )
		{
			Preferences.FpsDisplayEnabled = !Preferences.FpsDisplayEnabled;
		}
		else if ( clickedObject == _performanceTestButton )
		{
			Preferences.PerformanceTestEnabled = !Preferences.PerformanceTestEnabled;
		}
	}
}
