/*
 * Writes one CSV file per recording session. InitializeDataRecording opens the file in append mode
 * and writes the header. SaveData appends and flushes one row per call. StopDataRecording or
 * OnDestroy closes the file. When recordDataphp is set, the same rows are also gathered in memory
 * and posted as a form once the session ends.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class DataRecorder : MonoBehaviour
{
	private string filePath;
	private StreamWriter fs;  // for saving data
	[SerializeField]
	private bool recordData = false;
	private string allData;
	private bool recordDataphp = false;
	private WWWForm webForm;
	public void InitializeDataRecording(string fileName, string path, string header)
	{
		// While a file is open, the recordData guard makes a second initialize call do nothing, so
		// at most one writer is open at a time.
		if (!recordData)
		{
			if (recordDataphp) {
				allData = "";
				webForm = new WWWForm();
				webForm.AddField("id", fileName);
				webForm.AddField("header", header);
			}
			
			fileName += ".csv";
			filePath = path + fileName;
			fs = new StreamWriter(filePath, true);
			fs.WriteLine(header);
			recordData = true;
		}
	}
	public void StopDataRecording()
	{
		if (recordData)
		{
			fs.Close();
			recordData = false;
			if (recordDataphp) {
				StartCoroutine(senddatatophp());
			}
			
		}
	}
	public void SaveData(string dataString)
	{
		if (recordData)
		{
			fs.WriteLine(dataString);
			fs.Flush();
			
			allData = allData + dataString +"\n";
			
		}
	}
	
	IEnumerator senddatatophp()
	{
		
		webForm.AddField("data", allData);
		
		
		WWW www = new WWW("http://data.example/formunityaws.php", webForm);

		yield return www;
		if (www.error != null)
		{
			Debug.Log("!! Data Send Unsuccessful !!");
		}
		else
		{
			Debug.Log(www.text);

					
		}
	}
	
	
	void OnDestroy()
	{
		if (recordData)
		{
			fs.Close();
			recordData = false;
			if (recordDataphp) {
				StartCoroutine(senddatatophp());
			}
		}
	}

	int BoolToInt(bool state)
	{
		if (state)
		{
			return 1;
		}
		else
		{
			return 0;
		}
	}

}
