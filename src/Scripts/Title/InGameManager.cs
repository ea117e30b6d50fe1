/*
 * Loads the best score saved in PlayerPrefs, shows a streaming progress bar, and loads the "Title"
 * level once it can be loaded. In a web player it first checks the page and file names and, if
 * they don't match, opens homeURL instead. The instance survives scene loads and writes the high
 * score back on quit.
 */
using UnityEngine;
using System.Collections;

public class InGameManager: MonoBehaviour {

	public static InGameManager instance;

	public GameObject loadingTex;
	public GameObject barOut;
	public GameObject barIn;
	public Transform barBlack;
	public GameObject stars;

	public string thisGameName;
	public string homeURL = "http://www.arcadehost.example";
	public bool testing = false;
	
	// recorded across levels until game is quit:
	public static int highscore = 0;
	
	
	void Awake(){
		
	  bool yesScreen = false;
      bool webBuild = false;
	  
	  
     // Only the two web player platforms run the page check, so standalone builds never redirect.
     if (Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer )
	  {
		webBuild = true;
      }
	  
		if(webBuild){
			if(Application.srcValue != thisGameName+".unity3d"){
				yesScreen = true;
            }
			
			// The comparison ignores case, so a full URL differing only in letter case still
			// passes.
			if(string.Compare(Application.absoluteURL, homeURL+"/"+thisGameName+".unity3d", true) != 0){
				
				yesScreen = true;
            }
		}
		
		
		// When redirecting, the method returns early, so instance, highscore and the loading bar
		// are never set up.
		if(yesScreen && !testing){
			Application.OpenURL(homeURL);
			// exit this script
			return;
		}
		
		InGameManager.instance = this;
		DontDestroyOnLoad(this);
		
		InGameManager.highscore = PlayerPrefs.GetInt("High Score");
		StartCoroutine(LoadingBar());
	}//end of fn
	
	
	private IEnumerator LoadingBar(){
		
		stars.active = true;
		
		// WaitForSeconds is scaled, so at timeScale 99 the 6-second wait passes in about 6/99 ≈
		// 0.06 real seconds.
		Time.timeScale = 99;
		
		yield return new WaitForSeconds(6);
		
		Time.timeScale = 1;
		
		barBlack.gameObject.active = true;
		barIn.active = true;
		barOut.active = true;
		stars.renderer.enabled = true;
		loadingTex.active = true;
		
		
		Vector3 blackPos = Vector3.zero;
		float amount;
		
		while(!Application.CanStreamedLevelBeLoaded("Title")){
			amount = Application.GetStreamProgressForLevel("Title");
			
			blackPos = barBlack.position;
			// Example: at progress 0.5 the black bar's x position becomes 0.5 and its x scale
			// becomes 0.5; at 1 they reach 0.75 and 0.
			blackPos.x = Mathf.Lerp(0.25f, 0.75f, amount);
			barBlack.position = blackPos;
			
			blackPos = barBlack.localScale;
			blackPos.x = Mathf.Lerp(1f, 0f, amount);
			barBlack.localScale = blackPos;
			
			yield return 0;
		}
		
		Application.LoadLevel("Title");
		
	}//end of fn
	
	
	void OnApplicationQuit(){
		
		SaveHighScore();
	}//end of fn
	
	
	
	public void SaveHighScore(){
		
		PlayerPrefs.SetInt("High Score", InGameManager.highscore);
   	}//end of fn
	
}//end of class
