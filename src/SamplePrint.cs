using MisaFen;
using TMPro;
using UnityEngine;
using System.Collections.Generic;

using Random = System.Random;

/// <summary>
/// An example of loading and displaying database information from ODL.
/// Simply attach this file to a gameobject in the scene and hook up all of the garbage.
/// Enjoy! :)
/// </summary>

public class SamplePrint : MonoBehaviour
{
	public GameObject[] Samples;
	public bool mTrigger = false;

	// Use this for initialization
	void Start()
	{

	}

	private void PrintSample()
	{
		List<SampleData> db = DataManager<SampleDataManager, SampleData>.Instance.GetDatabase();

		// Samples needs at least one entry per row. Each must hold children named SampleID,
		// SampleName and SampleDesc.
		for (int i = 0; i < db.Count; i++)
		{

			LORNETIATextMeshProUGUI[] components = Samples[i].GetComponentsInChildren<LORNETIATextMeshProUGUI>();

			LORNETIATextMeshProUGUI Id = components.Find(m => m.name == "SampleID");
			Id.text = db[i].ID;

			LORNETIATextMeshProUGUI Name = components.Find(m => m.name == "SampleName");
			Name.text = db[i].Name;

			LORNETIATextMeshProUGUI Desc = components.Find(m => m.name == "SampleDesc");
			Desc.text = db[i].Description;
		}
	}

	// Update is called once per frame
	void Update()
	{
		// A trigger set before the session is ready stays pending until it is.
		if (!MisaFen.Singleton<SessionManager>.Instance.IsReady())
			return;

		if (mTrigger)
		{
			PrintSample();

			// Cleared after printing, so each toggle prints once.
			mTrigger = false;
		}
	}//end of update
}//end of class sampleprint
