/*
 * Base class for timed, chainable actions driven through Start, SkipToEnd and Stop. Start marks
 * the command in progress, then runs Execute either at once or after a WaitForSeconds coroutine on
 * the MainThread singleton. A run ends only when the subclass calls Complete, which raises
 * onComplete.
 */
using UnityEngine;
using System;
using System.Collections;
using MisaFen;

namespace Commands
{
public abstract class Command
{
	// Public vars
	public event Action<Command> onComplete;
	public bool inProgress { get; protected set; }


	// Private vars
	float seconds;
	Coroutine waitRoutine;
	/// <summary>
	/// Set just before each Execute call so that SkipToEnd never runs Execute a second time in the
	/// same run.
	/// </summary>
	bool executed;


	// Methods
	public Command(float seconds = 0.0f)
	{
		this.seconds = seconds;
	}


	protected abstract void Execute();


	public void Start()
	{
		if (inProgress)
		{
			return;
		}
		inProgress = true;
		executed = false;

		// If we have a wait coroutine, start it
		if (seconds > 0)
		{
			waitRoutine = Singleton<MainThread>.Instance.StartCoroutine(Wait());
		}
		// Otherwise, execute right away
		else
		{
			executed = true;
			Execute();
		}
	}


	public virtual void SkipToEnd()
	{
		SkipWait();
		if (!executed)
		{
			executed = true;
			Execute();
		}
	}


	public virtual void Stop()
	{
		SkipWait();
	}


	IEnumerator Wait()
	{
		yield return new WaitForSeconds(seconds);

		executed = true;
		Execute();

		waitRoutine = null;
	}


	protected void SkipWait()
	{
		// Stop the wait routine
		if (waitRoutine != null)
		{
			Singleton<MainThread>.Instance.StopCoroutine(waitRoutine);
			waitRoutine = null;
		}
	}


	protected void Complete()
	{
		// Guards against completing twice.
		if (!inProgress)
		{
			return;
		}
		inProgress = false;

		if (onComplete != null)
		{
			onComplete(this);
		}
	}
}
}
