/*
 * Passes the user name shown on this object's UILabel to Lobby when the loaded scene name contains
 * "lobby", and to RoomManager otherwise. It then calls that manager's UserAction; without a label,
 * nothing happens.
 */
using UnityEngine;

public class StartPrivateChat : MonoBehaviour {

    public PrivateChatManager privateChat;

    public void StartChat()
    {      
        UILabel label = GetComponent<UILabel>();

        if (label != null)
        {
            if (Application.loadedLevelName.Contains("lobby"))
            {
                Lobby.Instance.currentUserClicked = label.text;
                Lobby.Instance.UserAction();
            }
            else
            {
                RoomManager.Instance.currentUserClicked = label.text;
                RoomManager.Instance.UserAction();
            }
        }
    }
}
