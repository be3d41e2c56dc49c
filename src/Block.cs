using UnityEngine;

public class Block : MonoBehaviour {

	// Each cell is a child of its piece's root, which holds the BlockController.
	public void KillBlock() {
		transform.parent.GetComponent<BlockController>().DestroyBlock(transform);
	}

	// A ball that hits a placed cell goes back to the pool and takes the cell with it.
	void OnCollisionEnter(Collision collision) {
		collision.gameObject.SetActive(false);
		KillBlock();
	}
}
