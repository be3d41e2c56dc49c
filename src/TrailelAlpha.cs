using UnityEngine;

public class TrailelAlpha : MonoBehaviour
{

	public UIWidget gameplay;


	// Use this for initialization
	void Start ()
	{
	
	}
	
	public void SetAlpha ()
	{
		// Nearly transparent rather than zero; gameplay must be assigned first.
		gameplay.alpha = 0.01f;
	}

	// Update is called once per frame
	void Update ()
	{
	
	}
}
