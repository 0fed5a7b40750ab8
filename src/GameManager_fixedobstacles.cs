/*
 * Runs a recorded experiment of 6 rounds of 18 trials, with an optional 5 trial practice
 * beforehand. Each round covers every combination of 2 start positions, 3 target positions and 3
 * obstacle layouts, in shuffled order. The layouts are 3 of the 20 fixed ones in obs, chosen once
 * per session in Start. ResetGame sets up a trial and opens its CSV file through DataRecorder, and
 * FixedUpdate writes a row per physics step while recordDataOn is set. A contact or the 30 second
 * timeout runs RunGameOverSequnce, which closes the file and resets, repeating the trial if it was
 * lost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;


public class GameManager_fixedobstacles : MonoBehaviour
{
	
	
	public Transform playerAgent;
	public Transform Target;
	/// <summary>
	/// Holds one row per trial of a round: column 0 is the start code (1 or 2), column 1 the target
	/// code (1 to 3) and column 2 the layout code (1 to 3).
	/// </summary>
	int[,] trialState = new int[18, 3];
	
	public GameObject Obstacles;
	private Transform[] trObstacles;
	
	public TextMeshProUGUI trialStatusText;
	public GameObject trialStatusUI;
	
	public TextMeshProUGUI endScreenText;
	public Button startNewGameButton;
	public Button practiceButton;
	public GameObject startScreenUI;
	public GameObject endScreenUI;
	public GameObject practiceGameUI;
	public InputField participantidfield; 
	bool practicemode = false;
	bool practicemodecompleted = false;
	
	public GameObject Player;
	
	
	public bool isTraining = false;
	
	 
	
	public bool isVisual = false;
	
	
	float time;
	bool isGameOver = false;
	
	public bool islesson2 = false;
	
	private int[] trialorder;
	
	private int trialCount;
	
	public bool recordDataOn;
	
	private string keyPresses;
	private string keyPressesstring;
	
	/// <summary>
	/// Counts from 1, and ResetGame ends the session once it exceeds maxRounds, so 6 rounds of 18
	/// trials give the 108 shown in the status text.
	/// </summary>
	int roundNumber = 1;
	int maxRounds = 6;
	
	/// <summary>
	/// Holds the name of the object last touched in this trial, which is written into every data
	/// row, and ResetGame sets it back to None.
	/// </summary>
	string targethit = "None";
	
	// Start is called before the first frame update
	void Start()
    {
		
		endScreenUI.SetActive(false);
		trialStatusUI.SetActive(false);
		practiceGameUI.SetActive(false);
		startNewGameButton.interactable = false;
		practiceButton.interactable = false;
		
		
		
		// Files go under the project's data folder, and CreateDirectory also creates the OutData
		// parent when it is missing.
		csvDataFilePath = Application.dataPath + "/OutData/CSV";
        if (!Directory.Exists(csvDataFilePath))
        {
            Directory.CreateDirectory(csvDataFilePath);
        }
		
		recordDataOn = false;
		
		trObstacles = getChildren(Obstacles);
		
		
		
		// Input stays off until a trial reset or a practice reset enables the controller.
		Player.GetComponent<PlayerController>().enabled = false;
		
		//set up num sequence
		obsnos = Enumerable.Range(0, 20).OrderBy(g => Guid.NewGuid()).Take(3).ToArray();
		
	}
	
	
	public bool isKeyboardControl = true;
	
	/// <summary>
	/// Holds 20 layouts of 8 obstacles, each given as an x and a z local position, with y set to 1
	/// when the obstacle is placed.
	/// </summary>
	float[,,] obs = new float[,,] {{{4.822f,7.099f},{-6.38f,11.88f},{-3.762f,-13.76f},{3.684f,4.3778f},{-0.96f,-0.42f},{-4.14f,-1.01f},{6.6965f,-3.6121f},{5f,-10f}},{{8.7779f,-12.66f},{-6.16f,12.42f},{0.2678f,6.454f},{-2.3277f,-6.07f},{3.8723f,14.854f},{5.22f,0.1f},{-5.29f,1.507f},{5f,-10f}},{{-7.14f,-7.975f},{1.49f,11.68f},{6.597f,-4.783f},{-5.7531f,-12.7828f},{4.42f,6.65f},{-6.2418f,-0.2312f},{8.9205f,-0.5388f},{1.84f,-10f}},{{7.6f,14.35f},{8.5f,-4.24f},{-6.73f,8.09f},{-3.51f,7.88f},{11.3f,4.34f},{-3.02f,-6.78f},{4.11f,12.75f},{2.72f,-12.79f}},{{-11.44f,14.48f},{11.12f,10.18f},{-3.91f,4.56f},{12.98f,3.72f},{-6.48f,-1.32f},{-7.96f,-8.35f},{-2.64f,-2.27f},{1.59f,10.63f}},{{2.86f,4.7f},{-8.2f,-4.94f},{-7.53f,8.85f},{7.95f,-10.92f},{6.96f,5.61f},{-9.33f,11.82f},{6.76f,11.52f},{11.9f,14.04f}},{{-6.53f,-0.73f},{1.45f,14.33f},{1.31f,-12.83f},{-8.76f,-5.32f},{0.07f,1.01f},{3.27f,5.46f},{-7.18f,4.38f},{-7.8f,4.9f}},{{5.44f,12.61f},{11.98f,5.15f},{-13.45f,12.21f},{-11.15f,5.01f},{-7.95f,-0.41f},{1.43f,1.67f},{12.82f,-6.22f},{-12.26f,-4.13f}},{{9.76f,-9.63f},{-13.7f,8.81f},{-7.73f,-3.23f},{3.95f,-7.72f},{-2.07f,-8f},{-3.66f,-13.74f},{1.63f,7.79f},{9.84f,-2.23f}},{{6.23f,1.87f},{5.27f,9.18f},{-10.41f,11.09f},{-0.13f,-3.96f},{-1.79f,-0.76f},{4.99f,12.71f},{1.58f,-10.67f},{-2.21f,9.48f}},{{-4.71f,-7.17f},{1.04f,-3.97f},{-12.38f,5.74f},{9.47f,12.03f},{1.13f,-11.35f},{11.36f,2.42f},{-14.32f,-10.33f},{-10.04f,-0.08f}},{{12.07f,-6.51f},{-13.97f,-5.96f},{-4.38f,-6.22f},{-6.82f,7.22f},{4.06f,14.03f},{10.04f,13.33f},{-11.72f,-11.39f},{2.45f,4.07f}},{{3.68f,6.74f},{10.36f,-0.06f},{9.52f,0.79f},{-11.59f,-9.12f},{-0.09f,2.48f},{6.14f,-12.73f},{-10.88f,-10.64f},{-1.94f,-6f}},{{-3.84f,2.92f},{-5.58f,-6.44f},{7.71f,-4.43f},{-4.72f,-2.56f},{-13.06f,-14f},{11.87f,0.86f},{-9.34f,1.4f},{-7.03f,1.85f}},{{5.37f,0.87f},{11.25f,-2.7f},{1.64f,14.11f},{10.81f,7.28f},{-6.66f,7.01f},{-10.64f,-5.6f},{2.34f,4.8f},{-5.34f,-13.88f}},{{7.22f,13.99f},{3.41f,8.02f},{13.48f,-10.95f},{5.8f,-10.69f},{4.08f,-0.27f},{1.8f,-4.23f},{-11.11f,-1.34f},{14.59f,-5.23f}},{{7.95f,-6.98f},{-9.58f,-14.35f},{-11.66f,-12.94f},{8.89f,8.45f},{1.62f,-11.6f},{11.82f,-0.07f},{8.77f,2.56f},{-8.57f,-13.98f}},{{5.71f,2.36f},{-12.95f,-14.6f},{-8.46f,-6.95f},{12.77f,0.62f},{10.73f,-7.76f},{-0.61f,0.26f},{-1.81f,7.32f},{8.74f,-13.96f}},{{-2.09f,-1.99f},{7.87f,-13.58f},{-12.67f,8.1f},{-9.9f,4.38f},{-6.13f,13.36f},{12.49f,11.62f},{-10.34f,-10.16f},{0.21f,-10.53f}},{{-6.14f,11.82f},{-1.23f,-2.47f},{7.73f,-14.22f},{14.77f,2.35f},{-3.46f,-8.66f},{7.69f,-4.61f},{-2.61f,9.87f},{3.33f,6.9f}}};
	
	int[] obsnos;
	
	/// <summary>
	/// Each call flips the control mode. SetFileHeader reads it once when the session starts, while
	/// GetDataString reads it again for every row.
	/// </summary>
	public void keyboarddropdownchanged()
	{
		
		if (isKeyboardControl)
		{
			isKeyboardControl = false;
		}
		else
		{
			isKeyboardControl =true;
		}
		
	}
	
	public void OnStartGameClicked()
	{
		participantID = participantidfield.text;
		startScreenUI.SetActive(false);
		// The count must be 0 before initiazeTrial, which uses trialCount as its fill index; this
		// also discards the count left over from practice.
		trialCount = 0;
		
		
		SetFileHeader();
		
		
		initiazeTrial();
		ResetGame();
	}
	
	public void OnPracticeGameClicked()
	{
		practicemode = true;
		practicemodecompleted= false;
		startScreenUI.SetActive(false);
		practiceGameUI.SetActive(true);
		
		ResetPracticeGame();
	}
	public void OnInputChanged()
	{
		
		// The practice button stays disabled until the ID field is edited, and the start button
		// only becomes usable after practice is completed (see Update).
		practiceButton.interactable = true;
		
	}
	
	private void FixedUpdate()
    {
        if (recordDataOn)
        {
            // Writes one row per physics step, so the sampling rate follows the fixed timestep
            // rather than the frame rate.
            GetComponent<DataRecorder>().SaveData(GetDataString());
        }
    }
	
    // Update is called once per frame
    void Update()
    {
        time += Time.deltaTime;
		
		// Only recorded trials time out, because practice resets never set recordDataOn and so
		// practice trials have no time limit. Clearing recordDataOn first stops FixedUpdate from
		// writing more rows while the sequence waits.
		if (time >30f & recordDataOn & !isGameOver)
		{
			recordDataOn = false;
			StartCoroutine(RunGameOverSequnce(false));
			
		}
		
		// ResetPracticeGame only raises practicemodecompleted, and the switch back to the start
		// screen happens here on the following frame.
		if(practicemode && practicemodecompleted ){
			trialStatusUI.SetActive(false);
			startNewGameButton.interactable = true;
			practicemode = false;
			practiceGameUI.SetActive(false);
			startScreenUI.SetActive(true);
		}
		
    }
	
	public void GameOver(string targetName)
	{
		if (isGameOver) return;
		// The name is kept for the data rows. Recording continues during the 0.25 s wait in
		// RunGameOverSequnce, so the last rows of a trial carry this name.
		targethit = targetName;
		if (targetName == Target.gameObject.name)
		{
			
			StartCoroutine(RunGameOverSequnce(true));

		}
		else
		{
			StartCoroutine(RunGameOverSequnce(false));

		}

	}
	
	private void initiazeTrial(){
		
		// Lists the 2 x 3 x 3 = 18 combinations in order: for example, row 0 is (1,1,1), row 3 is
		// (1,2,1) and row 17 is (2,3,3).
		for (int j =1; j<3; j++)
		{
			for (int k =1; k<4;k++)
			{
				for (int l =1; l<4;l++)
				{
					trialState[trialCount,0] = j;
					trialState[trialCount,1] = k;
					trialState[trialCount,2] = l;
					trialCount++;
				}
			}
			
			
		}
		trialCount = 0;
		trialorder = new int[] { 0, 1, 2 ,3 , 4, 5 ,6, 7, 8,9,10,11,12,13,14,15,16,17};
		// This is a Fisher-Yates shuffle: each position i swaps with a random index in [0, i],
		// because Random.Range with int arguments excludes its upper bound.
		for (int i = trialorder.Length-1; i > 0; i--) {
			int j = UnityEngine.Random.Range(0,i+1);
			
			int temp = trialorder[i];
			trialorder[i] = trialorder[j];
			trialorder[j] = temp;
		}
		
	}
	
	IEnumerator RunGameOverSequnce(bool win)
	{
		// Until the reset below, a further contact or the timeout starts no second sequence.
		isGameOver = true;
		yield return new WaitForSeconds(.25f);
            // Closes this trial's file before ResetGame opens the next one.
            GetComponent<DataRecorder>().StopDataRecording();
		
		recordDataOn = false;
		
		if (!win)
		{ 
			// ResetGame increments trialCount after using it, so stepping back one makes the next
			// reset repeat the same trialorder slot. For example, a loss on slot 3 leaves
			// trialCount at 3 again. In practice mode a lost trial likewise does not count toward
			// the five.
			trialCount -= 1;
		}
		
		if (practicemode)
			{
				ResetPracticeGame();
			
			}
		else{
			ResetGame();
		}
		isGameOver = false;

		
	}
	
	public void ResetGame()
	{
		
		// Shows the overall trial number before the round roll-over below; for example, round 2
		// with trialCount 4 shows 4 + 1 + 18 = 23/108.
		trialStatusText.text =(trialCount+1+((roundNumber-1)*18)).ToString()+"/108";
		trialStatusUI.SetActive(true);
		Player.GetComponent<PlayerController>().enabled = true;
		Player.SetActive(true);
		Player.GetComponent<PlayerController>().newtrial = false;
		
		recordDataOn = true;
		
		
		// After 18 trials the round advances and the table is rebuilt with a fresh order, while
		// the layouts chosen in obsnos stay the same.
		if (trialCount>=18)
		{
			roundNumber +=1;
			trialCount = 0;
			initiazeTrial();
		}
		
		// At session end, int.Parse needs participantID to be an integer string, which is shown
		// here in hexadecimal (for example, 255 becomes FF). The rest of the method still runs,
		// but with recordDataOn false no file is opened.
		if (roundNumber>maxRounds)
		{
			
			
			Player.GetComponent<PlayerController>().enabled = false;
			trialStatusUI.SetActive(false);
			
			endScreenText.text = "Enter this Game ID into the qualtrics survey to receive payment\n"+int.Parse(participantID).ToString("X");
			
			endScreenUI.SetActive(true);
			recordDataOn = false;
			StartCoroutine(quitgame());
			
			
		}
		
		
		
		
		
		string dataFileName = "";
		
		// The name encodes the round, the slot index, the start and target codes and the chosen
		// obs layout index. The current date and time follow, with their parts joined without zero
		// padding.
		dataFileName = fileNameIDString+"_Part"+participantID+"_Round"+roundNumber+"_trial" + trialCount +"_"+"c"+trialState[trialorder[trialCount],0]+"_"+trialState[trialorder[trialCount],1]+"_"+obsnos[trialState[trialorder[trialCount],2]-1]+"_"+System.DateTime.Now.Year+System.DateTime.Now.Month+ System.DateTime.Now.Day+"_"+System.DateTime.Now.Hour+System.DateTime.Now.Minute+System.DateTime.Now.Second;
		
		
		if (recordDataOn)
        {
            GetComponent<DataRecorder>().InitializeDataRecording(dataFileName, csvDataFilePath + "/", fileHeader);
        }
		
		
		
		time = 0f;
		targethit = "None";
		
		// Start code 1 or 2 puts the player at x = -16 with z = 5 or z = -5, and the 90 degree yaw
		// turns it to face +x, toward the target edge.
		switch(trialState[trialorder[trialCount],0])
				{
				case 1:
				playerAgent.transform.rotation = Quaternion.Euler(0,90f,0);
				playerAgent.transform.localPosition = new Vector3(-16f, 1.1f, 5);
				break;
				
				case 2:
				playerAgent.transform.rotation = Quaternion.Euler(0,90f,0);
				playerAgent.transform.localPosition = new Vector3(-16f, 1.1f, -5);
				break;}
		
		
		// Target codes 1, 2 and 3 place the target on the x = 16 edge at z = 12, 0 and -12.
		switch(trialState[trialorder[trialCount],1])
				{
				case 1:
				Target.localPosition = new Vector3(16f, 1f, 12f);
				break;
				
				case 2:
				Target.localPosition = new Vector3(16f, 1f, 0);
				break;
				
				case 3:
				Target.localPosition = new Vector3(16f, 1f, -12f);
				break;}
		
		
		Debug.Log(obsnos[trialState[trialorder[trialCount],2]-1]);
		
		// Layout code l uses obsnos[l - 1], and obstacle i takes entry i of that layout, so the
		// Obstacles parent may have at most 8 children.
		switch (trialState[trialorder[trialCount],2])
				{
					case 1:
					for (int i = 0; i < trObstacles.Length; i++)
					{
					trObstacles[i].transform.localPosition = new Vector3(obs[obsnos[0],i,0], 1f, obs[obsnos[0],i,1]);
					}
					break;
					
					case 2:
					for (int i = 0; i < trObstacles.Length; i++)
							{
							trObstacles[i].transform.localPosition = new Vector3(obs[obsnos[1],i,0], 1f, obs[obsnos[1],i,1]);

							}
					break;
				
					case 3:
						for (int i = 0; i < trObstacles.Length; i++)
							{
							trObstacles[i].transform.localPosition = new Vector3(obs[obsnos[2],i,0], 1f, obs[obsnos[2],i,1]);

							}
					break;
				}

		
		
		// Advances to the next slot only after this one is fully set up, and RunGameOverSequnce
		// steps back after a loss.
		trialCount++;
		
	}
	
	
	
	public void ResetPracticeGame()
	{
		
		
		
		// Practice uses a fixed start, a random target z on the far edge and random obstacles, so
		// it never draws from obs or trialState.
		trialStatusText.text =(trialCount+1).ToString()+"/5";
		trialStatusUI.SetActive(true);
		Player.GetComponent<PlayerController>().enabled = true;
		Player.GetComponent<PlayerController>().newtrial = false;
		
		
		
		// At five counted trials the flag is raised and input is disabled. The positioning below
		// still runs before Update returns to the start screen.
		if (trialCount>=5)
		{
			practicemodecompleted = true;
			
			
			Player.GetComponent<PlayerController>().enabled = false;
		}
		
		
		
		
		time = 0f;
		
		playerAgent.transform.rotation = Quaternion.Euler(0,90f,0);
		
		playerAgent.transform.localPosition =new Vector3(-16, 1.1f, 5f);
			
		Target.localPosition = new Vector3(16, 1f, Random.Range(-16f, 16f));

		
		for (int i = 0; i < trObstacles.Length; i++)
		{
			trObstacles[i].transform.localPosition = new Vector3(Random.Range(-12f, 12f), 1f, Random.Range(-15f, 15f));

		}
		
		
		
		trialCount++;
		
	}
	
	
	
	IEnumerator quitgame()
	{
		
		// Uses a realtime wait, so the 8 seconds on the end screen pass even if timeScale has been
		// changed.
		yield return new WaitForSecondsRealtime(8);
		Application.Quit();
	}
	
	
	
	
	
	
	
	Transform[] getChildren(GameObject parent)
	{
		// Keeps only direct children of the parent, and inactive children leave null slots at the
		// end of the array.
		Transform[] objectsInScene = parent.GetComponentsInChildren<Transform>();
		Transform[] children = new Transform[parent.transform.childCount];
		int j = 0;
		foreach (Transform tr in objectsInScene)
		{
			if (tr.parent == parent.transform)
			{
				children[j] = tr;
				j++;
			}
			
		}
		
		return children;
	}
	
	private string participantID = "999";
	private string csvDataFilePath;
	
	public string fileNameIDString = "RouteSelection";
	
	private string fileHeader;
	
	void SetFileHeader()
	{
		
		string playerPos = "P1xpos,P1ypos,P1zpos,P1Heading,";
		string targPos = "Targetxpos,Targetypos,Targetzpos,";
		
		// Lists eight obstacle triples, matching obs. GetDataString writes one triple per child of
		// Obstacles, so rows line up with this header only when there are eight children.
		string obsPos = "O1xpos,O1ypos,O1zpos,O2xpos,O2ypos,O2zpos,O3xpos,O3ypos,O3zpos,O4xpos,O4ypos,O4zpos,O5xpos,O5ypos,O5zpos,O6xpos,O6ypos,O6zpos,O7xpos,O7ypos,O7zpos,O8xpos,O8ypos,O8zpos,";
		
		if (isKeyboardControl)
		{	
			keyPresses = "Space,LeftArrow,RightArrow,";
		}
		else
		{
			keyPresses = "ForwardTrigger,TurnIP,FrontAxisIP,";
		}
		
		string target_hit = "targethit,trialtime";
		
		// The column order must match GetDataString: player, target, obstacles, three input
		// columns, and then the hit name and the time.
		fileHeader = playerPos + targPos  + obsPos + keyPresses + target_hit;
		
		
		
		
	}
	
	string GetDataString()
	{
		
		
		// The heading is Atan2(forward.z, forward.x) in radians, measured from +x toward +z. At
		// the start yaw of 90 degrees forward is +x, so the heading is 0.
		string	player = playerAgent.localPosition.x + "," + playerAgent.localPosition.y + "," + playerAgent.localPosition.z + ","  + Mathf.Atan2(playerAgent.forward.z, playerAgent.forward.x) + ",";
		
		string	target = Target.localPosition.x + "," + Target.localPosition.y + "," + Target.localPosition.z + ",";
		
		
		string obsstrings = "";
		for (int h = 0; h < trObstacles.Length; h++)
		{
			obsstrings = obsstrings + trObstacles[h].transform.localPosition.x + "," + trObstacles[h].transform.localPosition.y + "," + trObstacles[h].transform.localPosition.z + ",";
		}
		
		if(isKeyboardControl){
		keyPressesstring = Input.GetKey(KeyCode.Space).ToString()+","+Input.GetKey(KeyCode.LeftArrow).ToString()+","+Input.GetKey(KeyCode.RightArrow).ToString()+",";
		}
		else{
		// Keyboard columns hold True or False, while controller columns hold the Fire1 button
		// state and the Horizontal and Vertical axis values.
		keyPressesstring = Input.GetButton("Fire1").ToString()+","+Input.GetAxis("Horizontal")+","+Input.GetAxis("Vertical")+",";
		}
		
		// trialtime is the number of seconds since the scene loaded, not since the trial began.
		string target_hit = targethit+","+(Time.timeSinceLevelLoad).ToString();
		
		
		return player + target + obsstrings +  keyPressesstring +  target_hit;
		
		
	} 
}
