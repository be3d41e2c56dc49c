/*
 * Treats this object's child transforms as one piece. Reset turns off their colliders, then
 * CheckBlocks raycasts below each block to set _CanDrop and colour it red or green. DropBlock
 * turns colliders back on and restores white.
 */
using UnityEngine;
using System.Collections;

public class BlockController : MonoBehaviour {

	public Transform[] _Blocks;
	public bool _CanDrop;

	void Start() {
		// The result includes this object's own transform and inactive children, so every loop
		// below also acts on the root.
		_Blocks = GetComponentsInChildren<Transform>(true);
	}

	public void Reset() {
		StartCoroutine(ResetCoroutine());
	}

    public void Delete() {
        foreach (Transform t in _Blocks) {
            Destroy(t.gameObject);
        }
        Destroy(this);
    }

	IEnumerator ResetCoroutine() {
		yield return new WaitForEndOfFrame();

		foreach(Transform t in _Blocks) { if (t.collider) t.collider.enabled = false; }
		_CanDrop = false;

		yield return new WaitForEndOfFrame();
		CheckBlocks();
		yield return null;
	}

	public void ChangeLayer(int layer) {
		foreach(Transform t in _Blocks) {
			t.gameObject.layer = layer;
		}
	}

	public void CheckBlocks() {
		_CanDrop = true;

		foreach(Transform t in _Blocks) {
			// Casts from one unit above each block downward 10 units; a single hit makes the whole
			// piece undroppable.
			if (Physics.Raycast(t.position + Vector3.up, -Vector3.up,10, GameController.Instance._CheckLayer)) {
				if (t.gameObject.renderer) t.gameObject.renderer.material.color = Color.red;
				_CanDrop = false;
			} else {
				if (t.gameObject.renderer) t.gameObject.renderer.material.color = Color.green;
			}
		}
	}

	public void DropBlock() {
		foreach(Transform t in _Blocks) {
			if (t.collider) t.collider.enabled = true;
			if (t.gameObject.renderer) t.gameObject.renderer.material.color = Color.white;
		}
	}

	public void DestroyBlock(Transform block) {
		int amountOfBlocks = _Blocks.Length;
		foreach(var t in _Blocks) {
			if (t == block) {
				t.gameObject.SetActive(false);
				GameController.Instance.Explode(t.position);
				Destroy(t.gameObject);
				break;
			}
		}
		// _Blocks is not shortened above, so this runs only when the array was empty to begin
		// with.
		if (amountOfBlocks == 0) {
			GameController.Instance._BlockControllers.Add(this.gameObject);
			this.gameObject.SetActive(false);
		}
	}
}
