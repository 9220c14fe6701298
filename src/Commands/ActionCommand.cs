/*
 * Wraps a delegate as a Command that, after any base delay, calls the action when it is non-null
 * and completes immediately.
 */
using System;

namespace Commands
{
public class ActionCommand : Command
{
	// Private vars
	Action action;


	// Methods
	public ActionCommand(float seconds, Action action) : base(seconds)
	{
		this.action = action;
	}

	public ActionCommand(Action action) : this(0.0f, action) { }

	protected override void Execute()
	{
		if (action != null)
		{
			action();
		}
		Complete();
	}
}
}
