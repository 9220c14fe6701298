/*
 * Pure delay: it completes on execution, so only the base Command wait elapses.
 */
using UnityEngine;

namespace Commands
{
public class WaitCommand : Command
{
	// Private vars
	float seconds;


	// Methods
	public WaitCommand(float seconds = 0) : base(seconds)
	{
		this.seconds = seconds;
	}

	sealed protected override void Execute()
	{
		Complete();
	}}
}
