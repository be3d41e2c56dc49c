using UnityEngine;

public class Block : MonoBehaviour {

	// Each cell is a child of its piece's root, which holds the BlockController.
	public void KillBolock() {
		transform.parent.GetComponent<BlockController>().DestroyBlock(transform);
	}
}
