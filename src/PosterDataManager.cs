/*
 * Loads the poster table after WrestlerDataManager, which PosterData.Populate needs to resolve
 * wrestlers. It also finds posters by wrestler ID or SS group ID, using a linear scan that returns
 * the first match or null.
 */
using System.IO;
using MisaFen;

public class PosterDataManager : DataManager<PosterDataManager, PosterData>
{
	public PosterDataManager()
		: base()
	{
		AddDependency(WrestlerDataManager.Instance);
	}

	// relative path to the database file
	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_Poster.json");
	}

	// Get the poster that recruits the given wrestler
	public PosterData GetPosterThatRecruitWrestler(string _wrestler_id)
	{
		foreach (var poster in GetDatabase())
		{
			// Posters with no wrestler are skipped. If several posters match, the first in
			// database order wins.
			if (poster != null && poster.WrestlerToRecruit != null && poster.WrestlerToRecruit.ID == _wrestler_id)
			{
				return poster;
			}
		}
		return null;
	}

	public PosterData GetPosterBySSGroupId(string _ss_group_id)
	{
		foreach (var poster in GetDatabase())
		{
			// Compares the group ID of the recruited wrestler's SSGroup.
			if (poster != null && poster.WrestlerToRecruit != null && poster.WrestlerToRecruit.SSGroup.ID == _ss_group_id)
			{
				return poster;
			}
		}
		return null;
	}
}
