/*
 * Singleton that caches its own GameObject's Camera at Start as FrontEndUICam.
 */
using MisaFen;
using UnityEngine;

public class FrontEndUICameraController : Singleton<FrontEndUICameraController>
{
	public Camera FrontEndUICam;

	private void Start()
	{
		this.FrontEndUICam = base.GetComponent<Camera>();
	}

	private void Update()
	{
	}
}
