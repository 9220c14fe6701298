// WPTournament.cs

using System;

public class WPTournament
{
    public string ID;
    // current rankpoint rank
    public int rank;

    public DateTime startTime;
    // endTime includes qualifier period
    public DateTime endTime;
}
