/*
 * Runs a list of subcommands at the same time. Execute subscribes to each one and starts it, and
 * OnSubcommandComplete counts completions until the count equals the list size, then completes.
 * Add returns false instead of adding while a run is in progress. ParallelCommand fixes the
 * element type to Command.
 */
using System.Collections.Generic;
using System.Linq;

namespace Commands
{
/// <summary>
/// A command that runs multiple subcommands in parallel. Completes when
/// all subcommands have completed.
/// </summary>
public class GenericParallelCommand<T> : Command
where T : Command
{
	// Private vars
	protected int completeCount = 0;
	// Public
	public GenericParallelCommand(float seconds, List<T> commands)
	: base(seconds)
	{
		this.commands = commands;
	}

	public GenericParallelCommand(float seconds, params T[] commands)
	: this(seconds, commands.ToList()) { }

	public GenericParallelCommand(List<T> commands) : this(0f, commands) { }
	public GenericParallelCommand(params T[] commands) : this(0f, commands) { }

	public int Count
	{
		get
		{
			return commands.Count;
		}
	}

	public bool Add(T command)
	{
		if(inProgress)
			return false;

		commands.Add(command);
		return true;
	}
	protected List<T> commands = new List<T>();
	sealed protected override void Execute()
	{
		// The count is reset on every run; an empty list completes at once.
		completeCount = 0;
		if(commands.Count <= 0)
		{
			Complete();
		}
		else
		{
			foreach(var command in commands)
			{
				// Subscribing before Start matters because a subcommand with no delay completes
				// inside Start and raises the count during this loop.
				command.onComplete += OnSubcommandComplete;
				command.Start();
			}
		}
	}

	void OnSubcommandComplete(Command target)
	{
		// Clear events and increment complete count
		target.onComplete -= OnSubcommandComplete;
		// Example: with three subcommands, the third completion brings the count to 3 and
		// completes this command.
		completeCount++;
		// If we've amassed the amount of commands, we're done!
		if(completeCount == commands.Count)
		{
			Complete();
		}
	}

	/// <summary>
	/// Handlers are removed before each subcommand is skipped so those completions don't advance
	/// the count; this command then completes itself.
	/// </summary>
	public override void SkipToEnd()
	{
		SkipWait();
		foreach(var command in commands)
		{
			// Clear events
			command.onComplete -= OnSubcommandComplete;
			command.SkipToEnd();
		}
		Complete();
	}

	public override void Stop()
	{
		if(inProgress)
		{
			SkipWait();
			foreach(var command in commands)
			{
				// Clear events
				command.onComplete -= OnSubcommandComplete;
				command.Stop();
			}
		}
	}
}
public class ParallelCommand : GenericParallelCommand<Command>
{
	public ParallelCommand(float seconds, List<Command> commands)
	: base(seconds)
	{
		this.commands = commands;
	}

	public ParallelCommand(float seconds, params Command[] commands)
	: this(seconds, commands.ToList()) { }

	public ParallelCommand(List<Command> commands) : this(0f, commands) { }
	public ParallelCommand(params Command[] commands) : this(0f, commands) { }
}
}
