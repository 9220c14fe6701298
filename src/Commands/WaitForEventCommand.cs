/*
 * Completes when an outside event fires. Execute hands OnEventTriggered to the subscribe delegate,
 * and the first trigger unsubscribes it and completes.
 */
using UnityEngine;
using System;

namespace Commands{
public class WaitForEventCommand : Command
{
	// Private vars
	private Action<Action> subscribe;
	private Action<Action> unsubscribe;


	// Methods
	public WaitForEventCommand(Action<Action> subscribe, Action<Action> unsubscribe) : base(0.0f)
	{
		this.subscribe = subscribe;
		this.unsubscribe = unsubscribe;
	}

	protected override void Execute()
	{
		subscribe(OnEventTriggered);
	}

	void OnEventTriggered()
	{
		unsubscribe(OnEventTriggered);
		Complete();
	}

	/// <summary>
	/// Skipping and stopping both unsubscribe; only skipping completes.
	/// </summary>
	public override void SkipToEnd()
	{
		unsubscribe(OnEventTriggered);
		Complete();
	}

	public override void Stop()
	{
		unsubscribe(OnEventTriggered);
	}
}
}
