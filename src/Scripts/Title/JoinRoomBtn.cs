/*
 * Shows one room's user count, capacity and name, and sends a join request by room name when
 * JoinGame is called. The room must be assigned before Start, and smartFox is set only if the
 * connection was already initialised at Awake.
 */
using UnityEngine;

using Sfs2X;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Util;

public class JoinRoomBtn : MonoBehaviour
{
	public Room room;
	
	public UILabel cIn;
	public UILabel cMax;
	public UILabel rName;
	
	private SmartFox smartFox;
	
	void Awake()
	{
		if (SmartFoxConnection.IsInitialized)
		{
			smartFox = SmartFoxConnection.Connection;
		}
	}
	
	void Start()
	{
		cIn.text = room.UserCount.ToString();
		cMax.text = "/" + room.MaxUsers.ToString();
		rName.text = room.Name;
	}
	
	public void JoinGame()
	{
		Debug.Log("Scelta la stanza "+ room.Name);
		smartFox.Send(new JoinRoomRequest(room.Name));
	}
}//end of class
