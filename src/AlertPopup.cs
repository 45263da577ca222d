/*
 * Shows a reusable alert popup with a title, a body and one to three labelled buttons, then
 * reports which label the user picked. GetInstance attaches the component to the Popup_Generic
 * scene object the first time it is needed. The first Show records the three button positions set
 * in the scene, and each later Show lays the buttons out from those saved positions. Every click
 * hides the popup first and then passes the chosen label, or "Close", to onButton.
 */
using UnityEngine;



public class AlertPopup : Menu {
	/// <summary>
	/// Called after the popup hides, with the pressed button's label or "Close"; Show never resets
	/// it, so it carries over from one alert to the next.
	/// </summary>
	public System.Action<string> onButton;
    private static AlertPopup instance;
    private string[] buttons;
    private Vector3[] buttonPositions;
    private bool ready = false;
	
	/// <summary>
	/// Distance between the first and third saved button positions, used to space two buttons
	/// evenly.
	/// </summary>
	private float totalSpace;
	


    public static AlertPopup GetInstance() {
        if (instance == null) {
            instance = MakeInstance();
        }
        return instance;
    }

    /// <summary>
    /// Returns null after logging an error when the scene object is missing, so GetInstance tries
    /// again on its next call.
    /// </summary>
    private static AlertPopup MakeInstance() {
        GameObject go = GameObject.Find("Popup_Generic");
        if (!go) {
            Debug.LogError("menu not found!");
            return null;
        }
        return go.AddComponent<AlertPopup>();
    }
    /// <summary>
    /// Must run before any button is moved: it copies the positions set in the scene, and every
    /// layout in Show overwrites the transforms.
    /// </summary>
    private void Setup() {
        buttonPositions = new Vector3[3];
        buttonPositions[0] = mapper.buttons["Button_1"].gameObject.transform.localPosition;
        buttonPositions[1] = mapper.buttons["Button_2"].gameObject.transform.localPosition;
        buttonPositions[2] = mapper.buttons["Button_3"].gameObject.transform.localPosition;
        totalSpace = Vector3.Distance(buttonPositions[0], buttonPositions[2]);
        ready = true;
    }
   
    /// <summary>
    /// buttons must hold at least one label, since the first entry is read unconditionally; labels
    /// past the third are ignored.
    /// </summary>
    public void Show(string title, string body, string[] buttons) {
        if (!ready) {
            Setup();
        }

        mapper.texts["Text_Title"].Text = title;
        mapper.texts["Text_Body"].Text = body;
        this.buttons = buttons;
        mapper.texts["Button_1_Text"].Text = buttons[0];
        if (buttons.Length > 1) {
            mapper.texts["Button_2_Text"].Text = buttons[1];
            if (buttons.Length > 2) {
                mapper.texts["Button_3_Text"].Text = buttons[2];
            }
        }
        // position buttons based on length of buttons!!!
        if (buttons.Length >= 3) {
            mapper.buttons["Button_1"].gameObject.transform.localPosition = buttonPositions[0];
            mapper.buttons["Button_2"].gameObject.transform.localPosition = buttonPositions[1];
            mapper.buttons["Button_3"].gameObject.transform.localPosition = buttonPositions[2];
        } else if (buttons.Length == 2) {
            // Two buttons sit a quarter of totalSpace below and above the middle slot; e.g. with
            // totalSpace 200 they end up 50 units either side of it.
            mapper.buttons["Button_1"].gameObject.transform.localPosition = buttonPositions[1] - Vector3.up*totalSpace*0.25f;
            mapper.buttons["Button_2"].gameObject.transform.localPosition = buttonPositions[1] + Vector3.up*totalSpace*0.25f;
            // Unused buttons are not deactivated; they are moved 10000 units back along negative
            // z.
            mapper.buttons["Button_3"].gameObject.transform.localPosition = buttonPositions[2] + Vector3.forward * -10000;
        } else {
            mapper.buttons["Button_1"].gameObject.transform.localPosition = buttonPositions[1];
            mapper.buttons["Button_2"].gameObject.transform.localPosition = buttonPositions[1] + Vector3.forward * -10000;
            mapper.buttons["Button_3"].gameObject.transform.localPosition = buttonPositions[2] + Vector3.forward * -10000;
        }
        base.Show();
    }

    public override void Hide() {
        base.Hide();
    }

    /// <summary>
    /// Hides before calling the handler, so a handler that shows another alert on this same
    /// instance is not hidden straight afterwards.
    /// </summary>
    void Button_1Click() {
        Hide();
        if (onButton != null) {
            onButton(buttons[0]);
        }
    }

    void Button_2Click() {
        Hide();
        if (onButton != null) {
            onButton(buttons[1]);
        }
    }

    void Button_3Click() {
        Hide();
        if (onButton != null) {
            onButton(buttons[2]);
        }
    }

    void Button_CloseClick() {
        Hide();
        if (onButton != null) {
            onButton("Close");
        }
    }
}
