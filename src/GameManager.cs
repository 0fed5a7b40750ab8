/*
 * Runs randomized episodes for a learning agent. ResetGame places the agent, the target and the
 * obstacles. A contact reported to GameOver, or a 30 second timeout, starts RunGameOverSequnce,
 * which shows the result. While isTraining is set, it also gives the agent a reward of +1 or -1
 * and ends its episode before resetting. These paths share isGameOver, so each episode ends only
 * once.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour

{
	
	
	public Transform playerAgent;
	public Transform Target;
	
	public GameObject Obstacles;
	private Transform[] trObstacles;
	
	[HideInInspector]
	public int noOfObs = 4;
	
	public TextMeshProUGUI intructionsText;
	public GameObject Player;
	public bool isTraining = false;
	
	 
	
	public bool isVisual = false;
	
	
	float time;
	bool isGameOver = false;
	
	public bool islesson2 = false;
	
	// Start is called before the first frame update
	void Start()
    {
		trObstacles = getChildren(Obstacles);
		
		ResetGame();

	}

    // Update is called once per frame
    void Update()
    {
        time += Time.deltaTime;
		
		// Once the timer passes 30 seconds one lost episode is started.
		if (time >30f & !isGameOver)
		{
			StartCoroutine(RunGameOverSequnce(false));
			
		}
		
		
    }
	
	public void GameOver(string targetName)
	{
		if (isGameOver) return;
		// Only contact with an object named like Target counts as a win, and any other name passed
		// in counts as a loss.
		if (targetName == Target.gameObject.name)
		{
			StartCoroutine(RunGameOverSequnce(true));

		}
		else
		{
			StartCoroutine(RunGameOverSequnce(false));

		}
		
		

	}
	
	IEnumerator RunGameOverSequnce(bool win)
	{
		// Until the reset below, a further contact or the timeout starts no second sequence.
		isGameOver = true;
		intructionsText.text = "";
		yield return new WaitForSeconds(.25f);
		
		
		if (win)
		{
			intructionsText.text = "WIN";
			
			if (isTraining)
				{
				// isVisual decides which agent component on Player receives the reward, so Player
				// must carry that component when isTraining is set.
				if (isVisual)
					{
					Player.GetComponent<PlayerAgentVisual>().AddReward(1f);
					Player.GetComponent<PlayerAgentVisual>().EndEpisode();
					}
				else{
					Player.GetComponent<PlayerAgent>().AddReward(1f);
					Player.GetComponent<PlayerAgent>().EndEpisode();
					}
				}
			
			
		}
		else
		{
			intructionsText.text = "LOST";
			
			if (isTraining)
				{
				if (isVisual)
					{
					Player.GetComponent<PlayerAgentVisual>().AddReward(-1f);
					Player.GetComponent<PlayerAgentVisual>().EndEpisode();
					}
				else{
					Player.GetComponent<PlayerAgent>().AddReward(-1f);
					Player.GetComponent<PlayerAgent>().EndEpisode();
					}
				}
			
			
			
			
		}
		intructionsText.text = "";
		ResetGame();
		isGameOver = false;

		
	}
	
	public void ResetGame()
	{
		time = 0f;
		
		intructionsText.text = Target.gameObject.name;
		
		
		trObstacles = getChildren(Obstacles);
		
		playerAgent.transform.rotation = Quaternion.Euler(0,90f,0);
		
		playerAgent.transform.localPosition = new Vector3(-14f, 1.1f, 14);
		
		
		// With islesson2 the agent starts on the x = -16 edge and the target sits on the opposite
		// x = 16 edge, each at a random z. Otherwise both can land anywhere in the arena.
		if (islesson2)
		{
		playerAgent.transform.localPosition = new Vector3(-16, 1f, Random.Range(-16f, 16f));
		Target.localPosition = new Vector3(16, 1f, Random.Range(-16f, 16f));
		}
		else
		{		
		
		playerAgent.transform.localPosition = new Vector3(Random.Range(-15f, 15f), 1f, Random.Range(-15f, 15f));
		
		
		Target.localPosition = new Vector3(Random.Range(-16f, 16f), 1f, Random.Range(-16f, 16f));

		}
		
		// trObstacles must hold at least noOfObs entries, and each one gets a random spot with x
		// in [-12, 12] and z in [-15, 15].
		for (int i = 0; i < noOfObs; i++)
		{
			trObstacles[i].transform.localPosition = new Vector3(Random.Range(-12f, 12f), 1f, Random.Range(-15f, 15f));

		}
		
		
		
		
		
		
		
	}
	
	Transform[] getChildren(GameObject parent)
	{
		// GetComponentsInChildren returns the parent and every descendant, so the loop keeps only
		// direct children. By default it skips inactive objects, and their slots then stay null at
		// the end of the array.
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
}
