/*
 * Base page that shows or hides its GameObject; subclasses extend both methods.
 */
using UnityEngine;

public class MenuPage : MonoBehaviour {

	public virtual void Activate() {
		gameObject.SetActive(true);
	}

	public virtual void Deactivate() {
		gameObject.SetActive(false);
	}
}
