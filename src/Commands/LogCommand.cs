/*
 * A Command with no delay that stores a level and text and completes as soon as it executes.
 */
using UnityEngine;

namespace Commands
{
public class LogCommand : Command
{
	// Enums
	public enum Level
	{
		Normal,
		Warning,
		Error
	}


	// Private vars
	string text;
	Level level;


	// Methods
	public LogCommand(Level level, string text) : base(0.0f)
	{
		this.level = level;
		this.text = text;
	}


	sealed protected override void Execute()
	{
		Complete();
	}
}
}
