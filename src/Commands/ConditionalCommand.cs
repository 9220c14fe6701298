/*
 * Chooses a branch when executed: it evaluates the condition, starts the pass or fail subcommand
 * and listens for its completion, which then completes this command. Without a fail command, a
 * false condition completes it at once.
 */
using UnityEngine;
using System;

namespace Commands
{
public class ConditionalCommand : Command
{
	// Members
	Func<bool> condition;
	Command onPassCommand;
	Command onFailCommand;
	Command activeCommand;


	// Methods
	public ConditionalCommand(Func<bool> condition, Command onPassCommand, Command onFailCommand = null)
		: base(0.0f)
	{
		this.condition = condition;
		this.onPassCommand = onPassCommand;
		this.onFailCommand = onFailCommand;
	}


	protected override void Execute()
	{
		if (condition())
		{
			StartSubcommand(onPassCommand);
		}
		else
		{
			if (onFailCommand != null)
			{
				StartSubcommand(onFailCommand);
			}
			else
			{
				Complete();
			}
		}
	}


	void StartSubcommand(Command command)
	{
		activeCommand = command;
		// Subscribe before Start, because a subcommand with no delay can complete inside Start.
		activeCommand.onComplete += OnSubcommandComplete;
		activeCommand.Start();
	}


	protected virtual void OnSubcommandComplete(Command target)
	{
		target.onComplete -= OnSubcommandComplete;
		activeCommand = null;
		Complete();
	}


	public override void SkipToEnd()
	{
		// If there's an active command, skip it
		if (activeCommand != null)
		{
			activeCommand.SkipToEnd();
		}
		else
		{
			// Skip whatever is the pass command
			if (condition())
			{
				// The condition is evaluated again here, so the branch that gets skipped follows
				// its current value.
				onPassCommand.SkipToEnd();
			}
			// If we have a fail command, skip it
			else if (onFailCommand != null)
			{
				onFailCommand.SkipToEnd();
			}

			Complete();
		}
	}


	public override void Stop()
	{
		if (activeCommand != null)
		{
			activeCommand.Stop();
		}
	}
}
}
