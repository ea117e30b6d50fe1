// Stand-in for AudioController (ClockStone audio toolkit, a plug-in that can't be had here):
// no sound device; it keeps what plays and the category volumes so the game's calls can be seen.
using System.Collections.Generic;

public static class AudioController
{
	static HashSet<string> playing = new HashSet<string>();
	static Dictionary<string, float> categoryVolumes = new Dictionary<string, float>();
	static string music = string.Empty;

	public static void Play(string audioID)
	{
		playing.Add(audioID);
	}

	public static void Stop(string audioID)
	{
		playing.Remove(audioID);
	}

	public static bool IsPlaying(string audioID)
	{
		return playing.Contains(audioID) || music == audioID;
	}

	public static void PlayMusic(string audioID)
	{
		music = audioID;
	}

	public static void PlayMusicPlaylist()
	{
		music = "Playlist";
	}

	public static void SetCategoryVolume(string name, float volume)
	{
		categoryVolumes[name] = volume;
	}

	public static float GetCategoryVolume(string name)
	{
		float volume;
		return categoryVolumes.TryGetValue(name, out volume) ? volume : 1f;
	}
}
