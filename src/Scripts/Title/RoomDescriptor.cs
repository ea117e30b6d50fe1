/*
 * Holds a SmartFox room together with its game type, level, player limits, current player count
 * and map name as plain settable properties.
 */
using UnityEngine;

using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Util;

public class RoomDescriptor
{
	public Room room;
	
	public RoomDescriptor()
	{
	}
	
	public StaticData.GameType gameType
	{
		get;
		set;
	}
	
	public StaticData.GameLevel gameLevel
	{
		get;
		set;
	}
	
	public int maxPlayers
	{
		get;
		set;
	}
	
	public GamePlayersType playersQtaType
	{
		get;
		set;
	}
	
	public int currentPlayers
	{
		get;
		set;
	}
	
	public string mapName
	{
		get;
		set;
	}
}
