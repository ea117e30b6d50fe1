/*
 * Holds a level's id, description and min/max values; PlayerLevelManager uses min as the XP
 * threshold.
 */
using UnityEngine;

using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Util;

public class LevelDescriptor
{
	public LevelDescriptor()
	{
	}
	
	public int id
	{
		get;
		set;
	}
	
	public string desc
	{
		get;
		set;
	}
	
	public int min
	{
		get;
		set;
	}
	
	public int max
	{
		get;
		set;
	}
}
