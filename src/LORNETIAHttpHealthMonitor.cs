/*
 * Keeps one static connection state. It moves from monitoring to disconnect when an HTTP status is
 * Unauthorized, or to the multiple-device state when that is called directly. Update must be
 * polled. While in either disconnect state it shows the indicator once showing is allowed and it
 * isn't already up. Disabled ignores statuses until Reset.
 */
using UnityEngine;
using MisaFen;
using System.Net;

public class LORNETIAHttpHealthMonitor
{
	
	private enum HealthMonitoring
	{
		monitoring = 0,
		disconnect,
		disconnectFromMultipleDevice,
		disabled
	}
	
	static private HealthMonitoring health = HealthMonitoring.monitoring;
	
	static public void Update(){
		if(health == HealthMonitoring.disconnect || health == HealthMonitoring.disconnectFromMultipleDevice) {
			
			if(ICDisconnectIndicator.CanBeShown() && !Singleton<ICDisconnectIndicator>.Instance.IsShowing())
			{		
				bool v = health == HealthMonitoring.disconnectFromMultipleDevice;
				Singleton<ICDisconnectIndicator>.Instance.ShowUnauthorized(v);
			}
		}
	}
	
	static public void UpdateStatus(HttpStatusCode status){
		if(health == HealthMonitoring.monitoring){
			if(status == HttpStatusCode.Unauthorized) {
				health = HealthMonitoring.disconnect;
			}
		}
	}
	
	static public void Reset(){
		health = HealthMonitoring.monitoring;
	}
	
	static public void Disable(){
		health = HealthMonitoring.disabled;
	}
	
	static public void DisconnectFromMultipleDevice(){
		health = HealthMonitoring.disconnectFromMultipleDevice;
	}
}
