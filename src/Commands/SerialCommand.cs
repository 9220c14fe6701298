using System.Collections.Generic;
using System.Linq;

namespace Commands
{

/// <summary>
/// A command that runs multiple subcommands in order. Completes when all
/// subcommands have completed.
/// </summary>
public class GenericSerialCommand<T> : Command
where T : Command
{
	// Private vars
	protected int completeCount = 0;


	// Methods
	public GenericSerialCommand(float seconds, List<T> commands)
	: base(seconds)
	{
		this.commands = commands;
	}

	public GenericSerialCommand(float seconds, params T[] commands)
	: this(seconds, commands.ToList()) { }

	public GenericSerialCommand(List<T> commands) : this(0f, commands) { }
	public GenericSerialCommand(params T[] commands) : this(0f, commands) { }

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
		// Reset so a restarted command begins at the first subcommand.
		completeCount = 0;

		// We have no subcommands, so we're done!
		if(commands.Count <= 0)
		{
			Complete();
		}
		else
		{
			// Only the first subcommand starts here. Each later one is started from the completion
			// handler.
			commands[0].onComplete += OnSubcommandComplete;
			commands[0].Start();
		}
	}

	protected virtual void OnSubcommandComplete(Command target)
	{
		// Clear events and increment complete count
		target.onComplete -= OnSubcommandComplete;
		completeCount = completeCount + 1;

		// If we've finished all commands, we're done!
		if(completeCount == commands.Count)
		{
			Complete();
		}
		// Otherwise, continue on with the next command
		else
		{
			// completeCount equals the index of the next subcommand. For example, after 2 of 3
			// complete, commands[2] starts.
			commands[completeCount].onComplete += OnSubcommandComplete;
			commands[completeCount].Start();
		}
	}

	public override void SkipToEnd()
	{
		SkipWait();
		foreach(var command in commands)
		{
			// Clear events
			command.onComplete -= OnSubcommandComplete;
			// Unsubscribes first so a skipped subcommand does not start the next one.
			command.SkipToEnd();
		}
		Complete();
	}

	public override void Stop()
	{
		if(inProgress)
		{
			SkipWait();
			// completeCount indexes the subcommand currently running.
			commands[completeCount].onComplete -= OnSubcommandComplete;
			commands[completeCount].Stop();
		}
	}
}
public class SerialCommand : GenericSerialCommand<Command>
{
	public SerialCommand(float seconds, List<Command> commands)
	: base(seconds)
	{
		// base(seconds) binds to the params overload with no commands. The caller's list then
		// replaces it and is kept by reference.
		this.commands = commands;
	}

	public SerialCommand(float seconds, params Command[] commands)
	: this(seconds, commands.ToList()) { }

	public SerialCommand(List<Command> commands) : this(0f, commands) { }
	public SerialCommand(params Command[] commands) : this(0f, commands) { }
}
}
