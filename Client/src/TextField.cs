/*
 * Extends the input field with a validation state, shown by an icon beside the field, and with
 * separate selected and unselected styling. Each late update restyles the field and calls
 * Validate. Validate holds Editing while the field is selected and, once it is deselected, settles
 * the status a single time from the text and an optional validator delegate. Revalidate forces a
 * new check, and clicking the icon on an invalid field restores the default text.
 */
using UnityEngine;
using System;
using static UI;

public class TextField : UIInput
{
    public enum ValidationStatus
    {
        Editing,
        Blank,
        Waiting,
        Valid,
        Invalid
    }
    
    public delegate ValidationStatus ValidationDelegate(string text);

    private const string unselectedBackgroundImage = "textfield";
    private const string selectedBackgroundImage = "textfield_active";
    private const string waitingValidationImage = "icon_refresh";
    private const float waitingValidationSpinTime = 1f;
    private const string validValidationImage = "img_checkmark";
    private const string invalidValidationImage = "img_x";

    /// <summary>
    /// Label text captured in Start; text equal to it counts as blank.
    /// </summary>
    protected String defaultText;

    [SerializeField]
    UISprite background;
    [SerializeField]
    UISprite validationSprite;

    [HideInInspector]
    public ValidationStatus ThisValidationStatus;

    public ValidationDelegate TextFieldValidator;

    public void Revalidate()
    {
        if (!selected)
        {
            ThisValidationStatus = ValidationStatus.Editing;
        }
        Validate();
    }

    /// <summary>
    /// The status is recomputed only while it is Editing, so a Waiting, Valid or Invalid result
    /// stays until Revalidate resets it on an unselected field or the field is selected again.
    /// </summary>
    private void Validate()
    {
        if (selected)
        {
            ThisValidationStatus = ValidationStatus.Editing;
        }
        else if (ThisValidationStatus == ValidationStatus.Editing)
        {
            if (text == String.Empty || text == defaultText)
            {
                ThisValidationStatus = ValidationStatus.Blank;
            }
            else if (TextFieldValidator != null)
            {
                ThisValidationStatus = TextFieldValidator(text);
            }
            else
            {
                // Without a validator, any entered text counts as Blank, which hides the icon.
                ThisValidationStatus = ValidationStatus.Blank;
            }
        }

        switch (ThisValidationStatus)
        {
            case ValidationStatus.Waiting:
                validationSprite.spriteName = waitingValidationImage;
                validationSprite.MakePixelPerfect();
                validationSprite.enabled = true;
                break;
            case ValidationStatus.Valid:
                validationSprite.spriteName = validValidationImage;
                // The rotation is reset because the same sprite may have been spinning while
                // Waiting.
                validationSprite.transform.localRotation = Quaternion.identity;
                validationSprite.MakePixelPerfect();
                validationSprite.enabled = true;
                break;
            case ValidationStatus.Invalid:
                validationSprite.spriteName = invalidValidationImage;
                validationSprite.transform.localRotation = Quaternion.identity;
                validationSprite.MakePixelPerfect();
                validationSprite.enabled = true;
                break;
            // Editing and Blank hide the icon.
            default:
                validationSprite.enabled = false;
                break;
        }
    }

    void Awake()
    {
        ThisValidationStatus = ValidationStatus.Blank;
    }
    
    void Start()
    {
        defaultText = label.text;
        UIEventListener.Get(validationSprite.gameObject).onClick += HandleValidationSpriteClicked;
    }

    /// <summary>
    /// Restoring the default text makes the next Revalidate settle on Blank; password masking is
    /// turned off so the default text shows as written.
    /// </summary>
    void HandleValidationSpriteClicked (GameObject clickedObject)
    {
        if (ThisValidationStatus == ValidationStatus.Invalid)
        {
            text = defaultText;
            label.password = false;
            Revalidate();
        }
    }

    void LateUpdate()
    {
        if (selected)
        {
            label.color = new Color(0f, 0f, 0f, label.color.a);
            label.effectColor = new Color(1f, 1f, 1f, label.effectColor.a);
            background.spriteName = selectedBackgroundImage;
            
        }
        else
        {
            label.color = new Color(1f, 1f, 1f, label.color.a);
            label.effectColor = new Color(0f, 0f, 0f, label.effectColor.a);
            background.spriteName = unselectedBackgroundImage;
        }

        Validate();

        // Spins the refresh icon 360 degrees per waitingValidationSpinTime, so a 0.02 s frame
        // turns it 7.2 degrees.
        if (ThisValidationStatus == ValidationStatus.Waiting)
        {
            var eulerAngles = validationSprite.transform.localRotation.eulerAngles;
            eulerAngles.z += (Time.deltaTime * 360f)/waitingValidationSpinTime;
            validationSprite.transform.localRotation = Quaternion.Euler(eulerAngles);
        }
        
        if(label.lineWidth > 0)
        {
            label.transform.localPosition = label.transform.localPosition.ModifyX(0);
        }
    }
}
