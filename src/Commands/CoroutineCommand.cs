using UnityEngine;
using System;
using System.Collections;
using MisaFen;

namespace Commands
{
/// <summary>
/// Runs the routine made by createRoutine on MainThread and completes once it has finished.
/// </summary>
public class CoroutineCommand : Command
{
	// Private vars
	Func<IEnumerator> createRoutine;
	Coroutine runningRoutine;

	/// <summary>
	/// Function called when "skip to end" is called on this command.
	/// If null, the coroutine will simply be executed.
	/// </summary>
	Action onSkipToEnd;


	// Methods
	public CoroutineCommand(float seconds, Func<IEnumerator> createRoutine, Action onSkipToEnd = null)
		: base(seconds)
	{
		this.createRoutine = createRoutine;
		this.onSkipToEnd = onSkipToEnd;
	}

	public CoroutineCommand(Func<IEnumerator> createRoutine, Action onSkipToEnd = null) : this(0.0f, createRoutine, onSkipToEnd)
	{
	}


	protected override void Execute()
	{
		// The wrapper coroutine lets Complete run after the inner routine. Each Execute creates a
		// fresh routine.
		Singleton<MainThread>.Instance.StartCoroutine(ExecuteCoroutine());
	}


	IEnumerator ExecuteCoroutine()
	{
		runningRoutine = Singleton<MainThread>.Instance.StartCoroutine(createRoutine());
		yield return runningRoutine;
		Complete();
	}


	public void StopCoroutine()
	{
		if (runningRoutine == null)
		{
			return;
		}

		Singleton<MainThread>.Instance.StopCoroutine(runningRoutine);
		runningRoutine = null;
	}


	void OnCoroutineComplete()
	{
		runningRoutine = null;
		Complete();
	}


	public override void SkipToEnd()
	{
		SkipWait();

		// Execute the skip function instead of the coroutine
		if (onSkipToEnd != null)
		{
			// The running routine is stopped before the skip action, so the two never both run.
			StopCoroutine();
			onSkipToEnd();
		}
		// Execute the coroutine if it is not already running
		else if (runningRoutine == null)
		{
			// Starts the routine if it is not running. Complete below finishes this command at
			// once, and the wrapper's later Complete does nothing because of the guard.
			Execute();
		}
		// Otherwise, just let it complete
		Complete();
	}


	public override void Stop()
	{
		SkipWait();
		StopCoroutine();
	}
}
}
