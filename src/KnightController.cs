using UnityEngine;

public class KnightController : MonoBehaviour {

	public void Idle() {
		animation.Play("Idle");
	}

	public void Die() {
		animation.Play("Die");
	}
}
