using UnityEngine;
using Sfs2X;
using Sfs2X.Requests;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

/// <summary>
/// Holds at most one private chat partner at a time. privateChatUserID of -1 means no partner.
/// </summary>
public class PrivateChatManager : MonoBehaviour
{
	public const string BUSY_MESSAGE = "This player is busy...";

	// Prevents chat sessions from being interrupted.
	private static bool ForceBusy = false;
	
	public TweenPosition privateChatTween;
	public UITextList privateChatList;
	public UIInput privateChatInput;
	
	public bool busyMode;
	public UICheckbox busyModeToggle;
	
	public int maxLineWidth = 30;
	
	private SmartFox smartFox;
	private int privateChatUserID = -1;
	
	void Awake()
	{
		smartFox = SmartFoxConnection.Connection;
		// Without a connection no listener is added, and every send is skipped.
		if (smartFox == null) return;
		smartFox.AddEventListener(SFSEvent.PRIVATE_MESSAGE, OnPrivateMessage);
		
		if(ForceBusy)
		{
			busyMode = true;
			
			if(busyModeToggle!=null)
				busyModeToggle.isChecked = true;
		}
	}
	
	/**
	 * Starts a private chat session by updating UI.
	 */
	public void StartPrivateChat(int partnerID)
	{
		// Starting a chat clears busy mode, both locally and in the carried-over flag.
		busyMode = false;
		
		ForceBusy = false;
		
		if(busyModeToggle!=null)
			busyModeToggle.isChecked = false;
		
		privateChatUserID = partnerID;
		privateChatTween.Play(true);
	}
	
	/**
	 * Ends a private chat session by cleaning up UI.
	 */
	public void EndPrivateChat()
	{
		privateChatTween.Play(false);
		privateChatUserID = -1;
		privateChatList.Clear();
	}
	
	/**
	 * When the user submits their text input, send the private message
	 * and display it in the list.
	 */
	public void OnPrivateSubmit()
	{
		busyMode = false;
		ForceBusy = false;
		
		if(busyModeToggle!=null)
			busyModeToggle.isChecked = false;
		
		// Symbols are stripped before sending. Text that is empty after stripping sends nothing.
		string text = NGUITools.StripSymbols(privateChatInput.text);
		
		if (!string.IsNullOrEmpty(text) && smartFox != null)
		{
			SendPrivateMessage(privateChatUserID, text);
			privateChatInput.text = string.Empty;
			privateChatInput.selected = false;
			
			string formattedText = smartFox.MySelf.Name + "> " + text;
			formattedText = WordWrap(formattedText);
			privateChatList.Add(formattedText);
		}
	}
	
	/**
	 * When a private message arrives, check if we're in busy mode.
	 * If busy, send "busy" message private chat, else accept private
	 * chat and display it in the list.
	 */
	public void OnPrivateMessage(BaseEvent evt)
	{
		string message = (string)evt.Params["message"];
		User sender = (User)evt.Params["sender"];

		if (sender.IsItMe)
			return;
		
		// Replies busy while in busy mode or while chatting with someone else. No reply is sent to
		// an incoming busy message, so two busy clients do not answer each other forever.
		if (busyMode || (sender.Id != privateChatUserID && privateChatUserID != -1))
		{
			if (((ISFSObject)evt.Params["data"]).GetUtfString("m") != BUSY_MESSAGE)
				SendPrivateMessage(sender.Id, BUSY_MESSAGE);
			return;
		}
		
		// The first accepted message opens a chat with its sender.
		if (privateChatUserID == -1)
			this.StartPrivateChat(sender.Id);
		
		ISFSObject obj = (SFSObject)evt.Params["data"];
		string fullMsg = sender.Name + "> " + obj.GetUtfString("m");
		Debug.Log(fullMsg);
		privateChatList.Add(WordWrap(fullMsg));
	}
	
	/**
	 * Sends a private message to the given user.
	 */
	private void SendPrivateMessage(int recipientID, string message)
	{
		if (smartFox != null)
		{
			// Custom object will hold our text message
			ISFSObject privMsgObj = new SFSObject();
			privMsgObj.PutUtfString("m", message);
			
			// Send private chat message to the other user
			smartFox.Send(new PrivateMessageRequest("privChat", recipientID, privMsgObj));
		}
	}

	void OnApplicationQuit()
	{
		if (smartFox != null)
		{
			// Remove SFS2X listeners
			smartFox.RemoveAllEventListeners();
			
			// Disconnect from server
			smartFox.Disconnect();
		}
	}
	
	void OnDestroy()
	{
		// This removes every listener on the shared connection, not only this script's.
		if (smartFox != null)
		{
			// Remove SFS2X listeners
			smartFox.RemoveAllEventListeners();
		}
	}
	
	// call from inspector.
	public void OnBusyToggle()
	{
		// Without a toggle, busyMode flips. With a toggle, its checked state is taken.
		if(busyModeToggle == null)
		{
			busyMode = !busyMode;
		}
		else
		{
			busyMode = busyModeToggle.isChecked;
		}
		
		ForceBusy = busyMode;
	}
	
	/// <summary>
	/// Breaks text on spaces into lines of at most maxLineWidth. Longer words are cut into chunks
	/// on their own lines: at width 30, a 70-character word gives 30, 30 and 10. The result starts
	/// with a space or a newline.
	/// </summary>
	public string WordWrap(string text)
    {
        string[] words = text.Trim().Split(' ');
        string line = string.Empty;
        int lineLen = 0;

        for (int i = 0; i < words.Length; ++i)
        {
            if (words[i].Length > maxLineWidth)
            {
                line += "\n";
                string str = words[i].Trim();
                while (str.Length > 0)
                {
                    line += str.Substring(0, Mathf.Min(maxLineWidth, str.Length));

                    if (str.Length > maxLineWidth)
                    {
                        str = str.Substring(maxLineWidth);
                        line += "\n";
                    }
                    else
                    {
                        lineLen = str.Length;
                        str = string.Empty;
                    }
                }
            }
            else if (lineLen + words[i].Length + 1 > maxLineWidth)
            {
                line = line + "\n" + words[i];
                lineLen = words[i].Length;
            }
            else
            {
                line = line + " " + words[i];
                lineLen += words[i].Length + 1;
            }
        }

        return line;
    }
}
