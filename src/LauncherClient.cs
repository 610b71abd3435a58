/*
 * Connects the launcher to the activation server through uLobby and sends activation, deactivation
 * and registration requests. Each request carries a key, an email and the machine identifier from
 * Activation. Each request opens a mask window, and the matching [RPC] result handler closes it
 * and then updates local activation state and the popups according to the error code.
 * ConnectToLobby must succeed first; a request made while disconnected only shows an error box. A
 * successful activation, registration or deactivation disconnects again.
 */
using System;
using UnityEngine;
using uLobby;

public class LauncherClient : MonoBehaviour
{
    private static LauncherClient instance;
	// Use this for initialization
	void Awake ()
	{
        // Publishes this component as the shared instance, then runs the activation check at
        // startup.
        instance = this;
        Activation.Instance.CheckActivation();
	}
	
    public static LauncherClient Instance {
        get { return instance; }
    }

    public void ConnectToLobby()
    {
        // A repeated call while already connected returns early, so the listener is not added a
        // second time.
        if(IsConnected)
        {
            Debug.LogWarning("already connected");
            return;
        }
        try
        {
            // Registers this object for the lobby's callbacks before connecting. Connection errors
            // are only logged, so callers must check IsConnected.
            Lobby.AddListener(this);
            Lobby.ConnectAsClient(LauncherConfig.Instance.ActivateServerIP, LauncherConfig.Instance.ActivateServerPort);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning(e);
        }
    }

    public bool IsConnected
    {
        get { return Lobby.isConnected; }
    }

    public void DisconnectToLobby()
    {
        Lobby.DisconnectImmediate();
        // Removing the listener after disconnecting lets a later ConnectToLobby add it again
        // cleanly.
        Lobby.RemoveListener(this);
    }

    #region Client Messages

    void uLobby_OnConnected()
    {
        Debug.Log("Connected to lobby");
    }
    
    void uLobby_OnDisconnected()
    {
        Debug.Log("Disconnected from lobby");
    }
    #endregion

    #region activation/deactivate/registter
    public void Activate(string key, string email)
    {
        if (false == this.IsConnected)
        {
            PopupWindow.Instance.ShowMsgBox("can not connect to activation server");
            return;
        }
        PopupWindow.Instance.ShowMaskWindow("Activating...");

        // The mask window stays open until a result handler closes it.
        Lobby.RPC("OnActivate", Lobby.lobby, key, email, Activation.Instance.UniqueIdentifier);
    }

    public void Deactivate(string key, string email)
    {
        if (false == this.IsConnected)
        {
            PopupWindow.Instance.ShowMsgBox("can not connect to activation server");
            return;
        }
        PopupWindow.Instance.ShowMaskWindow("Deactivating...");

        Lobby.RPC("OnDeactivate", Lobby.lobby, key, email, Activation.Instance.UniqueIdentifier);
    }

    public void Register(string key, string email, string username, string password)
    {
        if (false == this.IsConnected)
        {
            PopupWindow.Instance.ShowMsgBox("can not connect to activation server");
            return;
        }
        PopupWindow.Instance.ShowMaskWindow("Registering...");

        Lobby.RPC("OnRegister", Lobby.lobby, key, email, Activation.Instance.UniqueIdentifier, username, password);
    }
    #endregion
    [RPC]
    void OnActivateResult(int error, string msg)
    {
        PopupWindow.Instance.CloseMaskWindow();
    	// Error 0 activates locally, error 1 opens the registration window, and any other code
    	// shows the server's message.
    	if(error == 0)
        {
            // 单机版
        	Debug.Log("single player key");
            
            // Disconnects and clears the popups only if local activation succeeds; on failure the
            // connection stays open.
            if (Activation.Instance.Activate())
            {
                this.DisconnectToLobby();
                PopupWindow.Instance.ClearPopupWindows();

                PopupWindow.Instance.ShowMsgBox("Activate succeed.");
            }
            else
            {
                PopupWindow.Instance.ShowMsgBox("Activate error.");
            }
        }
        else if(error == 1)
        {
            // 网络版注册
            Debug.Log("multy player key");
            PopupWindow.Instance.ShowRegisterWindow();
        }
        else
        {
        	// 失败
            PopupWindow.Instance.ShowMsgBox(msg);
        }
    }

    [RPC]
    void OnDeactivateResult(int error, string msg)
    {
        PopupWindow.Instance.CloseMaskWindow();
    	// On success, local activation is cleared and the lobby connection is closed. The server
    	// message is shown in every case, including success.
    	if(error == 0)
        {
            Activation.Instance.Deactivate();

            PopupWindow.Instance.ClearPopupWindows();
            this.DisconnectToLobby();
        }

        PopupWindow.Instance.ShowMsgBox(msg);
    }

    [RPC]
    void OnRegisterResult(int error, string msg)
    {
        PopupWindow.Instance.CloseMaskWindow();
    	if(error == 0)
        {
            // Same local step as error 0 in OnActivateResult, with registration wording in the
            // message box.
            if (Activation.Instance.Activate())
            {
                this.DisconnectToLobby();
                PopupWindow.Instance.ClearPopupWindows();

                PopupWindow.Instance.ShowMsgBox("Register succeed.");
            }
            else
            {
                PopupWindow.Instance.ShowMsgBox("Register error.");
            }
        }
        else
        {
        	// 失败
            PopupWindow.Instance.ShowMsgBox(msg);
        }
    }
}
