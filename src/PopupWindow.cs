/*
 * Draws the launcher's modal IMGUI dialogs (activate, deactivate, register, options and an
 * agreement text), along with a full-screen mask and a message box. The public Show methods only
 * set boolean flags, and OnGUI checks each flag every frame and draws the matching window. Typed
 * values live in private strings that persist between frames. OK buttons validate those values and
 * forward them to LauncherClient. Cancel on the account dialogs also disconnects from the lobby.
 * Awake publishes the component through the static Instance.
 */
using System;
using UnityEngine;
using System.Net.Sockets;

public class PopupWindow : MonoBehaviour {
    /// <summary>
    /// This is set in Awake, so it is null before any instance wakes, and a later Awake replaces
    /// it.
    /// </summary>
    static PopupWindow instance;
    public GUIStyle blueCloseStyle;
    public GUIStyle redCloseStyle;
    public Rect closeBtnRect;

    public Texture2D registerWindowBackground;
    public Rect registerWindowRect;

    public Texture2D activateWindowBackground;
    public Rect activateWindowRect;
    public Texture2D unactivateWindowBackground;
    public Rect unactivateWindowRect;

    public Texture2D optionWindowBackground;
    public Rect optionWindowRect;

    public Texture2D pactWindowBackground;
    public Rect pactWindowRect;

    public Rect userNameRect;
    public Rect passwordRect;
    public Rect confirmRect;
    public Rect emailRect;
    public Rect keyRect;
    public Rect keyUnactivateRect;
    public Rect emailUnactivateRect;

    public GUIStyle okCancelStyle;
    public Rect okRect;
    public Rect cancelRect;

    public Rect registerOkRect;
    public Rect registerCancelRect;

    public Rect optionOkRect;
    public Rect optionCancelRect;
    public Rect optionIsWindowRect;
    public Texture2D optionWindowTexture1;
    public Texture2D optionWindowTexture2;

    public Rect optionScreenResolutionSliderRect;
    public Rect optionScreenResolutionLabelRect;

    public Rect optionGraphicsQualitySliderRect;
    public Rect optionGraphicsQualityLabelRect;

    public GUIStyle optionScreenResolutionSliderStyle;

    public Rect pactOkRect;
    public Rect pactCancelRect;
    public Rect pactCheckboxRect;
    public Texture2D pactAgreeTex1;
    public Texture2D pactAgreeTex2;
    /// <summary>
    /// Nothing resets this when the window closes, so the box stays ticked when the window reopens.
    /// </summary>
    bool bPactAgreed = false;

    /// <summary>
    /// Each dialog Show method calls ClearPopupWindows first, so at most one of these five dialog
    /// flags is set at a time. That lets all five share window id 0.
    /// </summary>
    bool showActivateWindow = false;
    bool showDeactivateWindow = false;
    bool showRegisterWindow = false;
    bool showOptionWindow = false;
    bool showPactWindow = false;

    public Texture2D maskWindowBackground;
    bool showMaskWindow = false;

    public Texture2D msgBackground;
    public Rect msgWindowRect;
    public Rect msgContentRect;
    public Rect msgOkRect;
    public GUIStyle msgContentStyle;
    bool showMsgBox = false;

    /// <summary>
    /// OnGUI assigns this to GUI.depth every frame. A lower depth draws above the OnGUI output of
    /// other behaviours.
    /// </summary>
    public int guiDepth = 9;
    string userName = string.Empty;
    string password = string.Empty;
    string confirm = string.Empty;
    /// <summary>
    /// The activate and deactivate windows share cdkey and email, so text typed in one shows in the
    /// other.
    /// </summary>
    string email = string.Empty;
    string cdkey = string.Empty;

    bool bFullScreen = true;
    /// <summary>
    /// The slider values are floats and are floored into indices. ShowOptionWindow reloads them
    /// from OptionConfig every time the window opens.
    /// </summary>
    float optionScreenResolutionSliderValue = 0.5f;
    float optionGraphicsQualitySliderValue = 0.5f;

    string maskString = string.Empty;
    string msgBoxContent = string.Empty;

    /// <summary>
    /// The mask and the message box use their own ids, apart from the dialogs' id 0, so they can be
    /// brought to the front and focused separately.
    /// </summary>
    int maskWndId = 10;
    int msgBoxWndId = 11;

    public static PopupWindow Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// On failure this opens the message box, which also raises the mask.
    /// </summary>
    bool CheckCdkey()
    {
        if (string.IsNullOrEmpty(cdkey))
        {
            Debug.LogError("cd key is empty");
            instance.ShowMsgBox("cd key is empty");
            return false;
        }
        return true;
    }

    bool CheckEmail()
    {
        if (string.IsNullOrEmpty(email))
        {
            Debug.LogError("email is empty");
            instance.ShowMsgBox("email is empty");
            return false;
        }
        // Only the first '@' is checked, and it must be neither the first nor the last character.
        // "a@b" gives pos 1 with length 3, so it passes. "@b" gives pos 0 and fails. "a@" gives
        // pos 1, which is not below 1, so it fails. With no '@' the index is -1 and the check
        // fails.
        int pos = email.IndexOf('@');
        if (pos < 1 || pos >= (email.Length - 1))
        {
            Debug.Log("email format error");
            instance.ShowMsgBox("email format error");
            return false;
        }
        return true;
    }

    void Activate()
    {
        if (!CheckCdkey())
        {
            return;
        }
        if (!CheckEmail())
        {
            return;
        }
        LauncherClient.Instance.Activate(cdkey, email);
    }

    void Deactivate()
    {
        if (!CheckCdkey())
        {
            return;
        }
        if (!CheckEmail())
        {
            return;
        }
        LauncherClient.Instance.Deactivate(cdkey, email);
    }

    /// <summary>
    /// Checks run in order and stop at the first failure. The name and password checks only log,
    /// while the key and email checks also show a message box. The password is sent as the result
    /// of MD5Encoding, not as typed.
    /// </summary>
    void Register()
    {
        if (string.IsNullOrEmpty(userName))
        {
            Debug.LogError("user name is empty");
            return;
        }

        if (string.IsNullOrEmpty(password))
        {
            Debug.LogError("password is empty");
            return;
        }

        if (string.IsNullOrEmpty(confirm))
        {
            Debug.LogError("password confirm is empty");
            return;
        }

        if (password != confirm)
        {
            Debug.LogError("password is not same as confirm");
            return;
        }

        if (!CheckCdkey())
        {
            return;
        }

        if (!CheckEmail())
        {
            return;
        }

        LauncherClient.Instance.Register(cdkey, email, userName, Activation.Instance.MD5Encoding(password));
    }

    public void ShowActivateWindow()
    {
        ClearPopupWindows();
        showActivateWindow = true;
    }

    public void ShowDeactivateWindow()
    {
        ClearPopupWindows();
        showDeactivateWindow = true;
    }

    public void ShowRegisterWindow()
    {
        ClearPopupWindows();
        showRegisterWindow = true;
    }
    public void ShowOptionWindow()
    {
        // Loading the saved settings here means slider changes discarded with Cancel are gone the
        // next time the window opens.
        optionScreenResolutionSliderValue = OptionConfig.Instance.ResolutionIndex;
        bFullScreen = OptionConfig.Instance.FullScreen;
        
        optionGraphicsQualitySliderValue = OptionConfig.Instance.GraphicsQualityIndex;

        ClearPopupWindows();

        showOptionWindow = true;
    }

    public void ShowPactWindow()
    {
        ClearPopupWindows();

        showPactWindow = true;
    }

    /// <summary>
    /// Other flags are left alone, so the mask is drawn over whatever dialog is open.
    /// </summary>
    public void ShowMaskWindow(string msg)
    {
        maskString = msg;
        showMaskWindow = true;
    }

    public void CloseMaskWindow()
    {
        showMaskWindow = false;
    }

    /// <summary>
    /// The message box flag is not cleared here, so an open message box survives a dialog switch.
    /// </summary>
    public void ClearPopupWindows()
    {
        showActivateWindow = false;
        showDeactivateWindow = false;
        showRegisterWindow = false;
        showOptionWindow = false;
        showPactWindow = false;
        showMaskWindow = false;
    }

    /// <summary>
    /// The mask opens with empty text behind the box to block clicks. Closing the box also closes
    /// the mask, so any earlier mask message goes away with it.
    /// </summary>
    public void ShowMsgBox(string content)
    {
        ShowMaskWindow(string.Empty);
        msgBoxContent = content;
        showMsgBox = true;
    }

    public void CloseMsgBox()
    {
        showMsgBox = false;
    }

    void ActivateWindow()
    {
        if (showActivateWindow)
        {
            // A full-screen button with an empty style draws nothing but takes clicks meant for
            // controls behind the window, which makes the dialog modal. Its result is ignored.
            GUI.Button(Main.Instance.ScreenRect, string.Empty, string.Empty);
            GUI.Window(0, activateWindowRect, DoActivateWindow, activateWindowBackground, string.Empty);
        }
    }

    void DoActivateWindow(int windowID)
    {
        cdkey = GUI.TextField(keyRect, cdkey);
        email = GUI.TextField(emailRect, email);
        if (GUI.Button(okRect, "OK", okCancelStyle))
        {
            Activate();
        }
        if (GUI.Button(cancelRect, "CANCEL", okCancelStyle))
        {
            // Cancel disconnects from the lobby before hiding the dialog.
            LauncherClient.Instance.DisconnectToLobby();

            ClearPopupWindows();
        }
    }

    void DeactivateWindow()
    {
        if (showDeactivateWindow)
        {
            GUI.Button(Main.Instance.ScreenRect, string.Empty, string.Empty);
            GUI.Window(0, unactivateWindowRect, DoDeactivateWindow, unactivateWindowBackground, string.Empty);
        }
    }

    void DoDeactivateWindow(int windowID)
    {
        cdkey = GUI.TextField(keyUnactivateRect, cdkey);
        email = GUI.TextField(emailUnactivateRect, email);
        if (GUI.Button(okRect, "OK", okCancelStyle))
        {
            Deactivate();
        }
        if (GUI.Button(cancelRect, "CANCEL", okCancelStyle))
        {
            LauncherClient.Instance.DisconnectToLobby();

            ClearPopupWindows();
        }
    }

    void RegisterWindow()
    {
        if (showRegisterWindow)
        {
            GUI.Button(Main.Instance.ScreenRect, string.Empty, string.Empty);
            GUI.Window(0, registerWindowRect, DoRegisterWindow, registerWindowBackground, string.Empty);
        }
    }

    void DoRegisterWindow(int windowID)
    {
        userName = GUI.TextField(userNameRect, userName);
        // The field is cut to 32 characters after each edit, every frame, so longer input never
        // remains.
        if (userName.Length > 32)
        {
            userName = userName.Substring(0, 32);
        }
        password = GUI.PasswordField(passwordRect, password, '*');
        if (password.Length > 32)
        {
            password = password.Substring(0, 32);
        }
        confirm = GUI.PasswordField(confirmRect, confirm, '*');
        if (confirm.Length > 32)
        {
            confirm = confirm.Substring(0, 32);
        }
        if (GUI.Button(registerOkRect, "OK", okCancelStyle))
        {
            Register();
        }
        if (GUI.Button(registerCancelRect, "CANCEL", okCancelStyle))
        {
            LauncherClient.Instance.DisconnectToLobby();

            ClearPopupWindows();
        }

    }

    void OptionWindow()
    {
        if (showOptionWindow)
        {
            GUI.Button(Main.Instance.ScreenRect, string.Empty, string.Empty);
            GUI.Window(0, optionWindowRect, DoOptionWindow, optionWindowBackground, string.Empty);
        }
    }

    string GetResolutionString(int index)
    {
        // The index must lie within Screen.resolutions. A 1920 by 1080 entry gives "1920X1080".
        Resolution resolution = Screen.resolutions[index];
        return (string.Empty + resolution.width + "X" + resolution.height);
    }

    void DoOptionWindow(int windowID)
    {
        GUI.Label(optionScreenResolutionLabelRect, GetResolutionString(Mathf.FloorToInt(optionScreenResolutionSliderValue)), optionScreenResolutionSliderStyle);
        // A maximum of Length minus 0.5 keeps the floored index inside the array. With 5
        // resolutions the slider tops out at 4.5, which floors to 4.
        optionScreenResolutionSliderValue = GUI.HorizontalSlider(optionScreenResolutionSliderRect, optionScreenResolutionSliderValue, 0.0f, Screen.resolutions.Length - 0.5f, string.Empty, optionScreenResolutionSliderStyle);

        GUI.Label(optionGraphicsQualityLabelRect, QualitySettings.names[Mathf.FloorToInt(optionGraphicsQualitySliderValue)], optionScreenResolutionSliderStyle);
        optionGraphicsQualitySliderValue = GUI.HorizontalSlider(optionGraphicsQualitySliderRect, optionGraphicsQualitySliderValue, 0.0f, QualitySettings.names.Length - 0.5f, string.Empty, optionScreenResolutionSliderStyle);
       
        // The fullscreen toggle is a button drawn with one of two textures for the current state,
        // and each click flips the state.
        if (bFullScreen)
        {
            if (GUI.Button(optionIsWindowRect, optionWindowTexture1, string.Empty))
            {
                bFullScreen = !bFullScreen;
            }
        }
        else
        {
            if (GUI.Button(optionIsWindowRect, optionWindowTexture2, string.Empty))
            {
                bFullScreen = !bFullScreen;
            }
        }

        if (GUI.Button(optionOkRect, "OK", okCancelStyle))
        {
            // Only OK writes the floored indices back and saves them. Until then the choices live
            // only in this component.
            OptionConfig.Instance.ResolutionIndex = Mathf.FloorToInt(optionScreenResolutionSliderValue);
            OptionConfig.Instance.FullScreen = bFullScreen;
            OptionConfig.Instance.GraphicsQualityIndex = Mathf.FloorToInt(optionGraphicsQualitySliderValue);
            OptionConfig.Save();

            ClearPopupWindows();
        }
        if (GUI.Button(optionCancelRect, "CANCEL", okCancelStyle))
        {
            ClearPopupWindows();
        }
    }

    void PactWindow()
    {
        if (showPactWindow)
        {
            GUI.Button(Main.Instance.ScreenRect, string.Empty, string.Empty);
            GUI.Window(0, pactWindowRect, DoPactWindow, pactWindowBackground, string.Empty);
        }
    }
    Vector2 scrollPosition = Vector2.zero;
    void DoPactWindow(int windowID)
    {
        Rect rect = new Rect(0, 0, 250, 300);
        // The content rect of 250 by 300 is taller than the 200-high view, so the text scrolls
        // vertically inside fixed window coordinates.
        scrollPosition = GUI.BeginScrollView(new Rect(30, 60, 270, 200), scrollPosition, rect);
        GUI.Label(rect, "This SOFTWARE PRODUCT is provided by CYRIVAN GAMES \"as is\" and \"with all faults.\" CYRIVAN GAMES makes no representations or warranties of any kind concerning the safety, suitability, lack of viruses, inaccuracies, typographical errors, or other harmful components of this SOFTWARE PRODUCT. There are inherent dangers in the use of any software, and you are solely responsible for determining whether this SOFTWARE PRODUCT is compatible with your equipment and other software installed on your equipment. You are also solely responsible for the protection of your equipment and backup of your data, and CYRIVAN GAMES will not be liable for any damages you may suffer in connection with using, modifying, or distributing this SOFTWARE PRODUCT.");
        GUI.EndScrollView();

        if (bPactAgreed)
        {
            if (GUI.Button(pactCheckboxRect, pactAgreeTex1, string.Empty))
            {
                bPactAgreed = !bPactAgreed;
            }
        }
        else
        {
            if (GUI.Button(pactCheckboxRect, pactAgreeTex2, string.Empty))
            {
                bPactAgreed = !bPactAgreed;
            }
        }

        // The OK button is drawn only after the box is ticked, and then it switches straight to
        // the activation dialog.
        if (bPactAgreed)
        {
            if (GUI.Button(pactOkRect, "OK", okCancelStyle))
            {
                ClearPopupWindows();
                ShowActivateWindow();
            }
        }
        if (GUI.Button(pactCancelRect, "CANCEL", okCancelStyle))
        {
            ClearPopupWindows();
        }
    }

    void MaskWindow()
    {
        if (showMaskWindow)
        {
            // The mask covers the whole screen under its own id, drawn after the dialogs in OnGUI.
            GUI.Window(maskWndId, Main.Instance.ScreenRect, DoMaskWindow, maskWindowBackground, string.Empty);
        }
    }

    void DoMaskWindow(int windowID)
    {
        // A click anywhere on the mask while a message box is open brings the box forward again,
        // so the box cannot stay hidden behind the mask.
        if (GUI.Button(Main.Instance.ScreenRect, string.Empty, string.Empty))
        {
            if (showMsgBox)
            {
                GUI.BringWindowToFront(msgBoxWndId);
                GUI.FocusWindow(msgBoxWndId);
            }
        }
        GUI.Label(Main.Instance.ScreenRect, maskString, msgContentStyle);
    }

    void MsgBox()
    {
        if (showMsgBox)
        {
            GUI.Button(Main.Instance.ScreenRect, string.Empty, string.Empty);
            GUI.Window(msgBoxWndId, msgWindowRect, DoMsgBoxWindow, msgBackground, string.Empty);
            // Bringing the box forward and focusing it every frame keeps it above the mask and the
            // dialogs that share id 0.
            GUI.BringWindowToFront(msgBoxWndId);
            GUI.FocusWindow(msgBoxWndId);
        }
    }

    void DoMsgBoxWindow(int windowID)
    {
        GUI.Label(msgContentRect, msgBoxContent, msgContentStyle);
        if (GUI.Button(msgOkRect, "OK", Main.Instance.purpleStyle))
        {
            // The message box and its mask close together. A mask opened by ShowMaskWindow without
            // a box stays until CloseMaskWindow or ClearPopupWindows.
            CloseMsgBox();
            CloseMaskWindow();
        }
    }

    void OnGUI()
    {
        // Each flag is checked in this fixed order every frame. The message box draws last and is
        // explicitly focused.
        GUI.depth = guiDepth;
        ActivateWindow();
        DeactivateWindow();
        RegisterWindow();
        OptionWindow();
        PactWindow();
        MaskWindow();
        MsgBox();
    }

    void Awake()
    {
        instance = this;
    }
}
