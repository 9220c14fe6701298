using System.Collections.Generic;
using Commands;


/// <summary>
/// The base class for specific post-match reveals. Use the base class if no special functionality
/// is needed
/// </summary>
public class PostMatchRevealCommand : SerialCommand
{
    /// <summary>
    /// Holds one flag for each added command, at the same index, so SkipToNext can stop at marked
    /// steps.
    /// </summary>
    private List<bool> skipPoints = new List<bool>();
    
    public PostMatchRevealCommand() : base()
    {
    }

    /// <summary>
    /// Skips to the next skip point within the reveal
    /// </summary>
    public virtual void SkipToNext()
    {
        if (!inProgress)
            return;

        // Unhooked so the forced SkipToEnd calls don't advance twice; the manual advance below
        // takes its place.
        commands[completeCount].onComplete -= OnSubcommandComplete;
        while (completeCount < commands.Count)
        {
            commands[completeCount].SkipToEnd();

            // Stops after finishing a skip-point command, leaving the next step to run normally.
            if (skipPoints[completeCount])
                break;

            completeCount++;
        }

        if (completeCount < commands.Count)
            OnSubcommandComplete(commands[completeCount]);
        else
            Complete();
    }

    /// <summary>
    /// Marks a command as a skip point in advance
    /// </summary>
    public virtual bool Add(Command command, bool isNextSkipPoint = false)
    {
        // A flag is kept only for commands actually added, so the two lists stay aligned.
        if (base.Add(command))
        {
            skipPoints.Add(isNextSkipPoint);
            return true;
        }
        return false;
    }
}
