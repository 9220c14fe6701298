/*
 * Cycles three effect objects in a two-step timed pattern. In each step fx1 restarts while fx2 and
 * fx3 take turns being on, holding for delayTime1 and then delayTime2. Update stops the coroutine
 * once loopTimes is zero or below.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FX_DelayControl : MonoBehaviour {

    public GameObject fx1;
    public GameObject fx2;
    public GameObject fx3;

    public float delayTime1;
    public float delayTime2;
    public int loopTimes = 3;

    void Start()
    {
        fx1.SetActive(false);
        fx2.SetActive(false);
        fx3.SetActive(false);
        StartCoroutine("test1");
    }

    void Update()
    {
        if ( loopTimes <= 0)
        {
            StopCoroutine("test1");
        }
    }

    IEnumerator test1()
    {
        while (loopTimes >= 0)
        {
            // Turning fx1 off and then on restarts it at the start of each step.
            fx1.SetActive(false);
            fx1.SetActive(true);
            fx2.SetActive(true);
            fx3.SetActive(false);

            yield return new WaitForSeconds(delayTime1);

            fx1.SetActive(false);
            fx1.SetActive(true);
            fx2.SetActive(false);
            fx3.SetActive(true);
            yield return new WaitForSeconds(delayTime2);
        }
    }
}
