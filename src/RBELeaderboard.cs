/*
 * Builds one event leaderboard from a parsed JSON dictionary: each row of the "lb" list becomes an
 * RBEEntry ranked by its position, and alliance fields default to empty or zero when absent. When
 * RBEManager's UseDebugLeaderboard flag is set, the board is padded to twenty rows with randomly
 * named dummies. Every score among the first twenty rows is then replaced by a random value, and
 * ranks are recomputed after a descending sort.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;
using MisaFen;

/* 
	RBE Board is a data class that holds information for a single RBE event leaderboard.
	
	It is instantiated by the RBEManager.
*/
public class RBELeaderboard
{
	public string					EventID;
	public List<RBEEntry>			LeaderboardEntries = new List<RBEEntry>();
    
	//debug
    private const string glyphs = "abcdefghijklmnopqrstuvwxyz0123456789";
    /// <summary>
    /// RandomName passes these to the int overload of Random.Range, whose upper bound is exclusive,
    /// so dummy names are 3 to 9 characters long.
    /// </summary>
    private int min = 3;
    private int max = 10;
    
	public RBELeaderboard(Dictionary<string, object> dict)
	{		
		EventID = TFUtils.LoadString(dict,"eventID", string.Empty);
		
		// A missing "lb" key makes the indexer throw KeyNotFoundException.
		List<object> theEntries = dict["lb"] as List<object>;
        
		for (int i = 0; i < theEntries.Count; i++)
		{
			Dictionary<string,object> obj = theEntries[i] as Dictionary<string,object>;
			RBEEntry entry = new RBEEntry();					
			
			entry.UserName = TFUtils.LoadString(obj,"name", string.Empty);			
            
            entry.UserId = TFUtils.LoadString(obj,"user_id", string.Empty);
            entry.Score = TFUtils.LoadInt(obj,"score", 0);
			// Rank comes from list position, not from score, so the third row gets rank 3 whatever
			// its score.
			entry.Rank = i + 1;

			entry.AllianceID = TFUtils.LoadString(obj, "alliance_id", string.Empty);			
			entry.AllianceName = TFUtils.LoadString (obj, "alliance_name", string.Empty);			

            entry.AllianceSymbol = TFUtils.TryLoadString(obj, "alliance_symbol");
            
            entry.AllianceMembers = (obj.ContainsKey("members")) ? TFUtils.LoadInt(obj, "members") : 0;
            // Level is read as a float and truncated toward zero, so 3.7 becomes level 3.
            entry.AllianceLevel = (obj.ContainsKey("level")) ? (int)TFUtils.LoadFloat(obj, "level") : 0;
            entry.AllianceMaxCount = (obj.ContainsKey("max_count")) ? TFUtils.LoadInt(obj, "max_count") : 0;

			LeaderboardEntries.Add(entry);
		}
        
        if ( RBEManager.Instance.UseDebugLeaderboard )
        {
            // Starts at the real row count, so 12 real rows get dummies ranked 13 to 20, and 20 or
            // more real rows get none.
            for ( int i = theEntries.Count ; i < 20 ; ++i )
            {
                RBEEntry missingEntry = CreateDummyBoardEntry( i + 1 );
                LeaderboardEntries.Add( missingEntry );
            }
        
           	// The padding above guarantees at least twenty rows here; Range(0, 100) yields scores
           	// 0 to 99, and rows past the twentieth keep their server score.
           	for ( int i = 0 ; i < 20 ; ++i )
           	{
           		RBEEntry entry = LeaderboardEntries[i];
           		int newScore = UnityEngine.Random.Range( 0, 100 );
           		entry.Score = newScore;
           	}
        
        	// List.Sort is unstable, so rows with equal scores can end up in any order before
        	// ranks are rewritten below.
        	LeaderboardEntries.Sort( (a,b) => { return b.Score.CompareTo(a.Score); } );
        	
        	for ( int i = 0 ; i < LeaderboardEntries.Count ; ++i )
        	{
        		RBEEntry entry = LeaderboardEntries[i];
        		entry.Rank = i + 1;
        	}
		}
	}


	private RBEEntry CreateDummyBoardEntry( int n )
    {
    	RBEEntry entry = new RBEEntry();				
		
		entry.UserName = RandomName();
		
		entry.Rank = n;
		entry.Score = 1;
		return entry;
    }
    
    private string RandomName()
    {
    	string name = string.Empty;
 		int userNameLength = UnityEngine.Random.Range(min, max);
 
        for (int i = 0; i < userNameLength; i++)
        {
            name += glyphs[UnityEngine.Random.Range(0, glyphs.Length)];
        }

        return name;
    }
};
