/*
 * Describes a match format as player and opponent team sizes. For example, sizes (2, 3) print as
 * "2v3". Equality compares both sizes, and a format is valid only when both sizes are positive.
 */
using System;

[Serializable]
public struct XvYMatchType{
	public int playerTeamSize;
	public int opponentTeamSize;
	public static XvYMatchType SINGLE = new XvYMatchType(1,1);
	public XvYMatchType(int p, int o){
		this.playerTeamSize = p;
		this.opponentTeamSize = o;
	}
	public bool isValid(){
		return playerTeamSize > 0 && opponentTeamSize > 0;
	}
	/// <summary>
	/// Compares against raw sizes without building a second struct.
	/// </summary>
	public bool Is(int playerTeamSize, int oppontTeamSize){
		return this.playerTeamSize == playerTeamSize && this.opponentTeamSize == oppontTeamSize;
	}
	public override string ToString(){
		return string.Format("{0}v{1}",playerTeamSize,opponentTeamSize);
	}
	public static bool operator ==(XvYMatchType a, XvYMatchType b){
		return a.playerTeamSize == b.playerTeamSize && a.opponentTeamSize == b.opponentTeamSize;
	}
	public static bool operator !=(XvYMatchType a, XvYMatchType b){
		return !(a==b);
	}
}
