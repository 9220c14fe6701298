using MisaFen;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// One row of the samples table; Name and Description can only be set by Populate.
/// </summary>
public class SampleData : LoadableData
{
	private string _Name;
	private string _Description;

	public string Name { get { return _Name; } }
	public string Description { get { return _Description; } }

	/// <summary>
	/// Populates the data using the specified dictionary.
	/// </summary>
	/// <param name='dict'>
	/// Dict of dictionary items loaded from JSON.
	/// </param>
	public override void Populate(Dictionary<string, object> dict)
	{
		// Missing keys become empty strings instead of failing the load.
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		_Name = TFUtils.LoadString(dict, "Name", string.Empty);
		_Description = TFUtils.LoadString(dict, "Description", string.Empty);

	}
}


public class SampleDataManager : DataManager<SampleDataManager, SampleData>
{	
	protected override string BuildFilePath()
	{
		// Built with Path.Combine, so the separator follows the running platform.
		return Path.Combine("Blueprints", "db_Samples.json");
	}
}
