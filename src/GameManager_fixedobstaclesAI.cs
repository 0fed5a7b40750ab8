/*
 * Runs a route-selection session. It builds 18 trial conditions (two start positions × three
 * target positions × three obstacle layouts), plays them in a shuffled order over six rounds, and
 * logs one CSV row per physics step. Start picks three of the twenty layouts in obs for the whole
 * session, builds the header and the first order, and calls ResetGame. ResetGame places the
 * player, target and obstacles for the next trial and opens its data file. A trial ends when
 * TargetObject calls GameOver or after 30 seconds; RunGameOverSequnce then stops recording and
 * calls ResetGame again, replaying any trial that was not won.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using System;
using Unity.MLAgents;
using TMPro;

public class GameManager_fixedobstaclesAI : MonoBehaviour
{
    public Transform playerAgent;
    public Transform Target;
    public GameObject Obstacles;
    /// <summary>
    /// Direct children of Obstacles, filled once in Start; the i-th child takes the i-th (x, z)
    /// pair of the chosen layout.
    /// </summary>
    private Transform[] trObstacles;

    public GameObject Player;
    public bool isTraining;
    public bool isVisual;
    /// <summary>
    /// Seconds since the current trial was set up; ResetGame zeroes it and Update ends the trial
    /// once it passes 30.
    /// </summary>
    private float time = 0f;
    private bool isGameOver = false;
    /// <summary>
    /// One row per condition: column 0 is the start case (1–2), column 1 the target case (1–3),
    /// column 2 the layout slot (1–3) into obsnos.
    /// </summary>
    private int[,] trialState = new int[18, 3];

    /// <summary>
    /// roundNumber counts full passes through the 18 conditions; the session ends once it exceeds
    /// maxRounds.
    /// </summary>
    int roundNumber = 1;
    int maxRounds = 6;
    /// <summary>
    /// Name of the object last reported to GameOver, written into each row; ResetGame sets it back
    /// to "None".
    /// </summary>
    private string targethit = "None";
    public bool islesson2 = false;
    /// <summary>
    /// Shuffled permutation of 0–17; position trialCount plays condition
    /// trialState[trialorder[trialCount]].
    /// </summary>
    private int[] trialorder;

    /// <summary>
    /// Twenty obstacle layouts, each with eight (x, z) local positions; y is fixed at 1 when they
    /// are applied.
    /// </summary>
    private float[,,] obs = { 
        {{4.822f,7.099f},{-6.38f,11.88f},{-3.762f,-13.76f},{3.684f,4.3778f},{-0.96f,-0.42f},{-4.14f,-1.01f},{6.6965f,-3.6121f},{5f,-10f}},
        {{8.7779f,-12.66f},{-6.16f,12.42f},{0.2678f,6.454f},{-2.3277f,-6.07f},{3.8723f,14.854f},{5.22f,0.1f},{-5.29f,1.507f},{5f,-10f}},
        {{-7.14f,-7.975f},{1.49f,11.68f},{6.597f,-4.783f},{-5.7531f,-12.7828f},{4.42f,6.65f},{-6.2418f,-0.2312f},{8.9205f,-0.5388f},{1.84f,-10f}},
        {{7.6f,14.35f},{8.5f,-4.24f},{-6.73f,8.09f},{-3.51f,7.88f},{11.3f,4.34f},{-3.02f,-6.78f},{4.11f,12.75f},{2.72f,-12.79f}},
        {{-11.44f,14.48f},{11.12f,10.18f},{-3.91f,4.56f},{12.98f,3.72f},{-6.48f,-1.32f},{-7.96f,-8.35f},{-2.64f,-2.27f},{1.59f,10.63f}},
        {{2.86f,4.7f},{-8.2f,-4.94f},{-7.53f,8.85f},{7.95f,-10.92f},{6.96f,5.61f},{-9.33f,11.82f},{6.76f,11.52f},{11.9f,14.04f}},
        {{-6.53f,-0.73f},{1.45f,14.33f},{1.31f,-12.83f},{-8.76f,-5.32f},{0.07f,1.01f},{3.27f,5.46f},{-7.18f,4.38f},{-7.8f,4.9f}},
        {{5.44f,12.61f},{11.98f,5.15f},{-13.45f,12.21f},{-11.15f,5.01f},{-7.95f,-0.41f},{1.43f,1.67f},{12.82f,-6.22f},{-12.26f,-4.13f}},
        {{9.76f,-9.63f},{-13.7f,8.81f},{-7.73f,-3.23f},{3.95f,-7.72f},{-2.07f,-8f},{-3.66f,-13.74f},{1.63f,7.79f},{9.84f,-2.23f}},
        {{6.23f,1.87f},{5.27f,9.18f},{-10.41f,11.09f},{-0.13f,-3.96f},{-1.79f,-0.76f},{4.99f,12.71f},{1.58f,-10.67f},{-2.21f,9.48f}},
        {{-4.71f,-7.17f},{1.04f,-3.97f},{-12.38f,5.74f},{9.47f,12.03f},{1.13f,-11.35f},{11.36f,2.42f},{-14.32f,-10.33f},{-10.04f,-0.08f}},
        {{12.07f,-6.51f},{-13.97f,-5.96f},{-4.38f,-6.22f},{-6.82f,7.22f},{4.06f,14.03f},{10.04f,13.33f},{-11.72f,-11.39f},{2.45f,4.07f}},
        {{3.68f,6.74f},{10.36f,-0.06f},{9.52f,0.79f},{-11.59f,-9.12f},{-0.09f,2.48f},{6.14f,-12.73f},{-10.88f,-10.64f},{-1.94f,-6f}},
        {{-3.84f,2.92f},{-5.58f,-6.44f},{7.71f,-4.43f},{-4.72f,-2.56f},{-13.06f,-14f},{11.87f,0.86f},{-9.34f,1.4f},{-7.03f,1.85f}},
        {{5.37f,0.87f},{11.25f,-2.7f},{1.64f,14.11f},{10.81f,7.28f},{-6.66f,7.01f},{-10.64f,-5.6f},{2.34f,4.8f},{-5.34f,-13.88f}},
        {{7.22f,13.99f},{3.41f,8.02f},{13.48f,-10.95f},{5.8f,-10.69f},{4.08f,-0.27f},{1.8f,-4.23f},{-11.11f,-1.34f},{14.59f,-5.23f}},
        {{7.95f,-6.98f},{-9.58f,-14.35f},{-11.66f,-12.94f},{8.89f,8.45f},{1.62f,-11.6f},{11.82f,-0.07f},{8.77f,2.56f},{-8.57f,-13.98f}},
        {{5.71f,2.36f},{-12.95f,-14.6f},{-8.46f,-6.95f},{12.77f,0.62f},{10.73f,-7.76f},{-0.61f,0.26f},{-1.81f,7.32f},{8.74f,-13.96f}},
        {{-2.09f,-1.99f},{7.87f,-13.58f},{-12.67f,8.1f},{-9.9f,4.38f},{-6.13f,13.36f},{12.49f,11.62f},{-10.34f,-10.16f},{0.21f,-10.53f}},
        {{-6.14f,11.82f},{-1.23f,-2.47f},{7.73f,-14.22f},{14.77f,2.35f},{-3.46f,-8.66f},{7.69f,-4.61f},{-2.61f,9.87f},{3.33f,6.9f}}
        };
    
    public string participantID = "AIRC1";
    public string fileNameIDString = "RouteSelection";

    // DATARECORDING VARIABLES
    int trialCount = 0;
    /// <summary>
    /// Three distinct layout indices drawn once per session; layout slot z uses obsnos[z - 1].
    /// </summary>
    int[] obsnos;
    public bool recordDataOn = false;
    private string fileHeader;
    private string csvDataFilePath;
    private string keyPresses;
    private string keyPressesstring;
    /// <summary>
    /// Selects keyboard keys, or the Fire1 button and the two axes, for the input columns;
    /// keyboarddropdownchanged toggles it.
    /// </summary>
    public bool isKeyboardControl = true;




    /// <summary>
    /// Order matters: SetFileHeader reads isKeyboardControl, and initiazeTrial must fill trialState
    /// and trialorder before ResetGame indexes them. trObstacles must also exist before ResetGame
    /// places the obstacles.
    /// </summary>
    void Start()
    {
        // SET DATAPATH VALUES
        csvDataFilePath = Application.dataPath + "/OutData/CSV";
        if (!Directory.Exists(csvDataFilePath))
        { // if directory doesn't exist create the directory
            Directory.CreateDirectory(csvDataFilePath);
        }

        recordDataOn = false;

        trObstacles = getChildren(Obstacles);
        // Orders 0–19 by random GUID keys and keeps the first three, so the three layouts always
        // differ; they stay the same in every round.
        obsnos = Enumerable.Range(0, 20).OrderBy(g => Guid.NewGuid()).Take(3).ToArray();
        SetFileHeader();
        initiazeTrial();
        ResetGame();       
    }

    /// <summary>
    /// Flips the input mode. The header built in Start keeps its labels, while GetDataString reads
    /// the current mode for each row.
    /// </summary>
    public void keyboarddropdownchanged()
    {
        if(isKeyboardControl)
        {
            isKeyboardControl = false;
        }
        else
        {
            isKeyboardControl = true;
            
        }
    }

    /// <summary>
    /// While a trial is recording, writes one row per physics step through the DataRecorder on this
    /// GameObject.
    /// </summary>
    void FixedUpdate()
    {
        if (recordDataOn)
        {
            GetComponent<DataRecorder>().SaveData(GetDataString());
        }
    }

    private void Update()
    {
        time += Time.deltaTime;

        // The timeout counts as a loss. Clearing recordDataOn first stops FixedUpdate from logging
        // during the 0.25 s wait and keeps this branch from firing again.
        if (time > 30f & recordDataOn & !isGameOver)
        {
            recordDataOn = false;
            StartCoroutine(RunGameOverSequnce(false));
        }
    }

    /// <summary>
    /// TargetObject calls this by name, passing the touched object's name. Only a name matching
    /// Target wins; any other name is a loss, and calls made while a sequence is running are
    /// ignored. Recording continues through the 0.25 s wait, so those rows carry the hit name.
    /// </summary>
    public void GameOver(string targetName)
    {
        if (isGameOver) return;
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

    /// <summary>
    /// Fills trialState with every (start, target, layout) triple in nested order, e.g. row 0 =
    /// (1,1,1), row 4 = (1,2,2), row 17 = (2,3,3). It then resets trialCount and shuffles
    /// trialorder.
    /// </summary>
    void initiazeTrial()
    {
        for (int i = 1; i < 3; i++)
        {
            for (int j = 1; j < 4; j++)
            {
                for (int z = 1; z < 4; z++)
                {
                    trialState[trialCount, 0] = i;
                    trialState[trialCount, 1] = j;
                    trialState[trialCount, 2] = z;
                    trialCount += 1;
                }

            }
        }
        trialCount = 0;

        trialorder = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17 };
        for (int i = trialorder.Length-1; i>0; i--)
        {
            // Range with int arguments excludes its upper bound, so j lies in 0..i and every order
            // is equally likely.
            int j = UnityEngine.Random.Range(0, i + 1);
            int temp = trialorder[i];
            trialorder[i] = trialorder[j];
            trialorder[j] = temp;

        }

    }

    IEnumerator RunGameOverSequnce(bool win)
    {
        // Until the reset below, a further contact or the timeout starts no second sequence.
        isGameOver = true;
        yield return new WaitForSeconds(0.25f);

        // Closes this trial's file before ResetGame opens the next one.
        GetComponent<DataRecorder>().StopDataRecording();

        recordDataOn = false;

        if (!win)
        {
            // ResetGame already advanced trialCount past the trial just played, so stepping back
            // makes it replay the same condition. For example, losing trial 4 leaves trialCount at
            // 5, which becomes 4.
            trialCount -= 1;
        }
        ResetGame();
        isGameOver = false;
    }



    /// <summary>
    /// Sets up the trial at index trialCount and then advances trialCount; it also switches
    /// recording on for that trial.
    /// </summary>
    public void ResetGame()
    {
        Player.GetComponent<PlayerAgent>().enabled = true;
        Player.SetActive(true);
        recordDataOn = true;

        // After 18 trials a new round starts with a fresh shuffle; the three layouts in obsnos are
        // kept.
        if (trialCount >= 18)
        {
            roundNumber = roundNumber + 1;
            trialCount = 0;
            initiazeTrial();
        }

        // Past the last round the agent is disabled and the app quits 8 real seconds later. The
        // rest of this method still places objects but opens no file, because recording is off.
        if (roundNumber > maxRounds)
        {
            Player.GetComponent<PlayerAgent>().enabled = false;
            recordDataOn = false;
            StartCoroutine(quitgame());
        }


        string fileNameStringTrial = "";

        // The file name holds participant, round, trial index, start and target cases, the layout
        // index into obs, and the local date and time, joined without zero padding.
        fileNameStringTrial = fileNameIDString + "_Part" + participantID + "_Round" + roundNumber + "_trial" + trialCount +"_c"+ trialState[trialorder[trialCount], 0]+"_"+ trialState[trialorder[trialCount], 1]+"_"+ obsnos[trialState[trialorder[trialCount],2]-1]+"_"+ DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + "_" + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();

        if (recordDataOn)
        {
            GetComponent<DataRecorder>().InitializeDataRecording(fileNameStringTrial, csvDataFilePath + "/", fileHeader);
        }


        time = 0f;
        targethit = "None";

        // Both start cases face +x (yaw 90) at x = -16, one at z = 5 and one at z = -5.
        switch (trialState[trialorder[trialCount], 0])
        {
            case 1:
                playerAgent.transform.rotation = Quaternion.Euler(0, 90, 0);
                playerAgent.transform.localPosition = new Vector3(-16f, 1.1f, 5);
                break;

            case 2:
                playerAgent.transform.rotation = Quaternion.Euler(0, 90, 0);
                playerAgent.transform.localPosition = new Vector3(-16f, 1.1f, -5);
                break;
        }
        // The target sits at x = 16, at z = 12, 0 or -12.
        switch (trialState[trialorder[trialCount], 1])
        {
            case 1:
                Target.localPosition = new Vector3(16f, 1f, 12f);
                break;

            case 2:
                Target.localPosition =  new Vector3(16f, 1f, 0f);
                break;

            case 3:
                Target.localPosition =  new Vector3(16f, 1f, -12f);
                break;


        }
        Debug.Log(obsnos[trialState[trialorder[trialCount], 2]-1]);

        // Layout slot z puts child i at obs[obsnos[z-1], i]; since i indexes the eight pairs,
        // Obstacles must have at most eight children.
        switch (trialState[trialorder[trialCount], 2])
        {
            case 1:
                for (int i = 0; i < trObstacles.Length; i++)
                {
                    trObstacles[i].transform.localPosition = new Vector3(obs[obsnos[0], i, 0], 1f, obs[obsnos[0], i, 1]);
                }
                break;

            case 2:
                for (int i = 0; i < trObstacles.Length; i++)
                {
                    trObstacles[i].transform.localPosition = new Vector3(obs[obsnos[1], i, 0], 1f, obs[obsnos[1], i, 1]);
                }
                break;

            case 3:
                for (int i = 0; i < trObstacles.Length; i++)
                {
                    trObstacles[i].transform.localPosition = new Vector3(obs[obsnos[2], i, 0], 1f, obs[obsnos[2], i, 1]);
                }
                break;


        }
        // Moves on to the next trial; a loss undoes this in RunGameOverSequnce.
        trialCount += 1;


    }

    /// <summary>
    /// Waits in real time, so the delay holds whatever the time scale is.
    /// </summary>
    IEnumerator quitgame()
    {
        yield return new WaitForSecondsRealtime(8f);
        Application.Quit();
    }

    // MOVEMENT DATA RECORDING
    private void SetFileHeader()
    {
        // Builds 36 column names in the order GetDataString writes its values: 4 for the player, 3
        // for the target, 8 obstacles × 3, then 3 for input and 2 extras.
        string freadP1Location, fTargetLocation, fObscoordinates;

            
        freadP1Location = "P1xpos,P1ypos,P1zpos,P1Heading,";

            
        fTargetLocation = "Targetxpos,Targetypos,Targetzpos,";


        fObscoordinates = "O1xpos,O1ypos,O1zpos,O2xpos,O2ypos,O2zpos,O3xpos,O3ypos,O3zpos,O4xpos,O4ypos,O4zpos,O5xpos,O5ypos,O5zpos,O6xpos,O6ypos,O6zpos,O7xpos,O7ypos,O7zpos,O8xpos,O8ypos,O8zpos,";



        // The input labels follow isKeyboardControl as it is when this runs.
        if (isKeyboardControl)
        {
            keyPresses = "Space,LeftArrow,RightArrow,";
        }
        else
        {
            keyPresses = "ForwardTrigger,TurnIP,FrontAxisIP,";
        }
            
        
        string fExtras = "targethit,trialtime";
        


        fileHeader = freadP1Location + fTargetLocation + fObscoordinates + keyPresses + fExtras ;
    }

    private string GetDataString()
    {

        // The heading is Atan2 of the forward vector's z and x, in radians; facing +x, as both
        // start poses do, gives 0.
        string p1Location,targetLocation,obsLocation;



        // Values for all games
        p1Location = playerAgent.localPosition.x + "," + playerAgent.localPosition.y + "," + playerAgent.localPosition.z + "," + Mathf.Atan2(playerAgent.forward.z, playerAgent.forward.x) + ",";

        // targetLocation
        targetLocation = Target.localPosition.x + "," + Target.localPosition.y + "," + Target.localPosition.z + ",";

        obsLocation = "";

        // Writes one x, y, z triple per obstacle child.
        for(int i = 0; i < trObstacles.Length; i++)
        {
            obsLocation += trObstacles[i].transform.localPosition.x + "," + trObstacles[i].transform.localPosition.y + "," + trObstacles[i].transform.localPosition.z + ",";
        }

        // Keyboard mode writes True/False for Space and the two arrows. Otherwise it writes Fire1
        // as True/False, then the Horizontal and Vertical axis values.
        if (isKeyboardControl)
        {
            keyPressesstring = Input.GetKey(KeyCode.Space).ToString() + "," + Input.GetKey(KeyCode.LeftArrow)
                    .ToString() + "," + Input.GetKey(KeyCode.RightArrow).ToString() + ",";
        }

        else
        {
            keyPressesstring = Input.GetButton("Fire1").ToString() + "," +   
                Input.GetAxis("Horizontal") + "," + Input.GetAxis("Vertical") + ",";
        }

        //Extras 
        string extraString = targethit + "," + Time.timeSinceLevelLoad.ToString();

        // The trialtime column holds Time.timeSinceLevelLoad, the seconds since the scene loaded,
        // not the per-trial time field.
        return p1Location + targetLocation + obsLocation + keyPressesstring + extraString;

    }

    /// <summary>
    /// Returns only the direct children of parent, in the order GetComponentsInChildren lists them.
    /// The array is sized by childCount, so inactive children, which that call skips by default,
    /// leave null slots.
    /// </summary>
    private Transform[] getChildren(GameObject parent)
    {
        Transform[] trTempArray = parent.GetComponentsInChildren<Transform>();
        Transform[] trReturnArray = new Transform[parent.transform.childCount];
        int i = 0;
        foreach (Transform tr in trTempArray)
        {
            if (tr.parent == parent.transform)
            {
                trReturnArray[i] = tr;
                i++;
            }
        }
        return trReturnArray;
    }
}
