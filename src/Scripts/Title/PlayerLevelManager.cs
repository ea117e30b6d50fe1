/*
 * Turns an XP total into a level number using the levels' min thresholds, and a level number into
 * an icon name.
 */
using UnityEngine;

public class PlayerLevelManager
{
	public PlayerLevelManager()
	{
	}
	
	public static int GetPlayerLevelByXP(int xp)
	{
		int trophyLevel = 1;
		
		// Scans from the highest level down and expects keys 1..Count. Example: with minimums 0,
		// 100 and 250, xp 120 fails key 3 and passes key 2, giving level 2. XP below every minimum
		// returns 1.
		for(int i = StaticData.levels.Count - 1; i >= 0; i--)
		{
			if(xp >= StaticData.levels[i+1].min)
			{
				trophyLevel = i+1;
				break;
			}
		}
		
		return trophyLevel;
	}
	
	public static string GetPlayerLevelIcon(int level)
	{
		string levelObjectImage = "wooden_staff";
		
		// Levels outside 1–13 keep the "wooden_staff" default.
		switch(level)
		{
			case 1:
			levelObjectImage = "wooden_staff";
			break;
			
			case 2:
			levelObjectImage = "dual_wooden_staff";
			break;
			
			case 3:
			levelObjectImage = "wooden_trident";
			break;
			
			case 4:
			levelObjectImage = "silver_trident";
			break;
			
			case 5:
			levelObjectImage = "silver_trident_blue_gem";
			break;
			
			case 6:
			levelObjectImage = "gold_trident";
			break;
			
			case 7:
			levelObjectImage = "gold_trident_red_gem";
			break;
			
			case 8:
			levelObjectImage = "bronze_crown";
			break;
			
			case 9:
			levelObjectImage = "bronze_crown_gem";
			break;
			
			case 10:
			levelObjectImage = "silver_crown";
			break;
			
			case 11:
			levelObjectImage = "silver_crown_gem";
			break;
			
			case 12:
			levelObjectImage = "gold_crown";
			break;
			
			case 13:
			levelObjectImage = "gold_crown_gem";
			break;
		}
		
		return levelObjectImage;
	}//end of fn
}
