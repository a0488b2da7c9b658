/*
 * Returns its GameObject to SpawnManager after time seconds, starting the timer again on start and
 * on each enable.
 */
using UnityEngine;
using System.Collections;

public class TimedPoolReturn : MonoBehaviour {
	public float time = 2;
	
	private void Start () {
		Reset();
	}

	private void OnEnable () {
		Reset();
	}
	
	private void Reset() {
		StartCoroutine(Destroy(this.gameObject, time));
	}
	
	public IEnumerator Destroy(GameObject go, float timer) {
		yield return new WaitForSeconds(timer);
		// Skips an object destroyed during the wait.
		if (go != null) {
			SpawnManager.instance.UnSpawnObject(go);
		}
	}
}
