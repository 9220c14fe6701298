/*
 * Turns one mission record from a key-value dictionary into typed read-only properties, which
 * Populate fills once. Rewards is built from the comma-separated Reward string, and
 * CompletionCondition chooses Type. Title and Description are replaced with their localized text
 * at the end, so callers see translated text rather than the raw keys.
 */
using MisaFen;
using System;
using System.Collections.Generic;  

public class MissionData : LoadableData
{
	public string Title
	{
		get;
		private set;
	}

	public string Description
	{
		get;
		private set;
	}

	public string[] Reward
	{
		get;
		private set;
	}

	public RewardEntry[] Rewards
	{
		get;
		private set;
	}

	public string Category
	{
		get;
		private set;
	}

	public int Number
	{
		get;
		private set;
	}

	public string Condition
	{
		get;
		private set;
	}

	public string X
	{
		get;
		private set;
	}

	public string Y
	{
		get;
		private set;
	}

	public string Z
	{
		get;
		private set;
	}

	public int MinLevel
	{
		get;
		private set;
	}

	public int MaxLevel
	{
		get;
		private set;
	}

	public int Duration
	{
		get;
		private set;
	}

	public MissionType Type
	{
		get;
		private set;
	}

	/// <summary>
	/// Sets every property in one pass; the string loads pass string.Empty as their fallback.
	/// </summary>
	public override void Populate(Dictionary<string, object> dict)
	{
		this.ID = TFUtils.LoadString(dict, "ID", string.Empty);
		this.Title = TFUtils.LoadString(dict, "Title", string.Empty);
		this.Description = TFUtils.LoadString(dict, "Description", string.Empty);
		string text = TFUtils.LoadString(dict, "Reward", string.Empty);
		// Reward keeps the raw pieces, so a value "a,b" gives two entries.
		this.Reward = text.Split(new char[]
		{
			','
		});
		List<RewardEntry> list = new List<RewardEntry>();
		string[] reward = this.Reward;
		for (int i = 0; i < reward.Length; i++)
		{
			string entry = reward[i];
			// Any piece for which CreateRewardEntry returns null is left out of Rewards, so
			// Rewards can be shorter than Reward.
			RewardEntry rewardEntry = this.CreateRewardEntry(entry, null, null, -1, false);
			if (rewardEntry != null)
			{
				list.Add(rewardEntry);
			}
		}
		this.Rewards = list.ToArray();
		this.Category = TFUtils.LoadString(dict, "Category", string.Empty);
		try
		{
			this.Number = TFUtils.LoadInt(dict, "Number", 0);
		}
		catch
		{
			// If the load throws, Number becomes int.MaxValue instead of the whole record failing.
			this.Number = int.MaxValue;
		}
		this.Condition = TFUtils.LoadString(dict, "CompletionCondition", string.Empty);
		this.X = TFUtils.LoadString(dict, "X", string.Empty);
		this.Y = TFUtils.LoadString(dict, "Y", string.Empty);
		this.Z = TFUtils.LoadString(dict, "Z", string.Empty);
		// The fallbacks int.MinValue and int.MaxValue give the widest possible level range.
		this.MinLevel = TFUtils.LoadInt(dict, "MinLevel", -2147483648);
		this.MaxLevel = TFUtils.LoadInt(dict, "MaxLevel", 2147483647);
		// Duration is not read from the dictionary and always stays 0.
		this.Duration = 0;
		// Victory is the default, so a null condition or one matched by none of the checks below
		// keeps Victory; "win" only sets it again.
		this.Type = MissionType.Victory;
		string condition = this.Condition;
		if (condition != null)
		{
			if (!(condition == "win"))
			{
				if (!(condition == "levelSS"))
				{
					if (!(condition == "gacha"))
					{
						if (!(condition == "item"))
						{
							if (!(condition == "evo"))
							{
								if (!(condition == "ability"))
								{
									if (!(condition == "poster"))
									{
										// "levelAbility" maps to Moves, while "ability" above maps
										// to Moves_Levelup.
										if (!(condition == "levelAbility"))
										{
											if (!(condition == "factionJoin"))
											{
												if (!(condition == "factionBeg"))
												{
													if (condition == "factionHelp")
													{
														this.Type = MissionType.FactionHelp;
													}
												}
												else
												{
													this.Type = MissionType.FactionBeg;
												}
											}
											else
											{
												this.Type = MissionType.FactionJoin;
											}
										}
										else
										{
											this.Type = MissionType.Moves;
										}
									}
									else
									{
										this.Type = MissionType.Posters;
									}
								}
								else
								{
									this.Type = MissionType.Moves_Levelup;
								}
							}
							else
							{
								this.Type = MissionType.Enhance;
							}
						}
						else
						{
							this.Type = MissionType.UseItem;
						}
					}
					else
					{
						this.Type = MissionType.Loot;
					}
				}
				else
				{
					this.Type = MissionType.SS_Levelup;
				}
			}
			else
			{
				this.Type = MissionType.Victory;
			}
		}
		// Localization runs last and replaces the keys loaded above with the text returned for
		// them.
		this.Title = LORNETIALocalization.Get(this.Title);
		this.Description = LORNETIALocalization.Get(this.Description);
	}
}
