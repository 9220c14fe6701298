using System;
using Commands;


/// <summary>
/// An extended serial command for the post-match flow that has skip functionality
/// </summary>
public class PostMatchFlowCommand : GenericSerialCommand<PostMatchRevealCommand>
{
    /// <summary>
    /// Called when the flow hits the skip all button
    /// </summary>
    public event Action showSkipAllButton;
    
    /// <summary>
    /// Called when the flow hits the summary screen for player input
    /// to move onto other game screens
    /// </summary>
    public event Action showSummaryButtons;


    /// <summary>
    /// Every reveal is hooked so the skip-all and summary buttons can be raised as the flow moves
    /// through its steps.
    /// </summary>
    public PostMatchFlowCommand(params PostMatchRevealCommand[] commands) : base(0, commands)
    {
        foreach (var command in commands)
        {
            command.onComplete += onCommandComplete;
        }
    }

    /// <summary>
    /// Skips the current reveal to its end, but doesn't advance
    /// the commands
    /// </summary>
    public void SkipToNextInCurrentReveal()
    {
        // Nothing is skipped while the first reveal is still running or after every reveal has
        // finished.
        if (completeCount <= 0 || commands.Count <= completeCount)
            return;
        
        commands[completeCount].SkipToNext();
    }
    
    /// <summary>
    /// Skips to the summary screen if one exists
    /// </summary>
    public void SkipToSummary()
    {
        // Does nothing when the flow is already on or past the summary, or still in the first
        // reveal.
        if (completeCount <= 0 || commands.Count - 1 <= completeCount)
            return;

        // Unhook before skipping so the forced completions below don't advance the serial flow a
        // second time.
        commands[completeCount].onComplete -= OnSubcommandComplete;
        
        while (completeCount < commands.Count - 1)
        {
            commands[completeCount].SkipToEnd();
            completeCount++;
        }

        // Re-hook the final reveal so its normal completion still finishes the whole flow.
        commands[completeCount].onComplete += OnSubcommandComplete;
        commands[completeCount].Start();

        showSummaryButtons?.Invoke();
    }

    public int GetCompleteCount()
    {
        return completeCount;
    }

    public void InsertCommand(int index, PostMatchRevealCommand command)
    {
        commands.Insert(index, command);

        // Keeps completeCount on the same running command when a reveal is inserted at or before
        // it.
        if (completeCount >= index)
            completeCount++;
    }

    /// <summary>
    /// Each handler fires once per command because it unhooks itself.
    /// </summary>
    private void onCommandComplete(Command command)
    {
        command.onComplete -= onCommandComplete;
        
        //  First command is assumed to be the "initial feeling" Reveal for the victory or 
        //  defeat flow
        if (command == commands[0])
        {
            showSkipAllButton?.Invoke();
        }
        //  Second to last command is assumed to be the Summary screen in both the victory and
        //  defeat flow
        else if (command == commands[commands.Count - 2])
        {
            showSummaryButtons?.Invoke();
        }
    }
}
