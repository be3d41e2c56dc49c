using UnityEngine;

public class KnightController : MonoBehaviour {

	public void Idle() {
		animation.Play("Idle");
	}

	public void Die() {
		animation.Play("Die");
	}

	// A ball that hits the knight goes back to the pool and ends the round.
	void OnCollisionEnter(Collision collision) {
		collision.gameObject.SetActive(false);
		GameController.Instance.GameOver();
	}
}
