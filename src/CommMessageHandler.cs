/*
 * Marks a method with the ICMPMessageType values passed to the attribute's constructor.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public class CommMessageHandler : Attribute
{
	public CommMessageHandler(params ICMPMessageType[] inMessageTypes)
	{
		this.messageTypes = inMessageTypes;	
	}

	public ICMPMessageType[] messageTypes { get; private set; }
}
