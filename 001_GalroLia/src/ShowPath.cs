using UnityEngine;

public class ShowPath: MonoBehaviour
{
	private Vector3 lastPos;
	
	void Start()
	{
		lastPos = transform.position;
	}
	
	void Update()
	{
		Vector3 currentPos = transform.position;
		Debug.DrawLine(lastPos, currentPos, Color.green, 500f);
		lastPos = currentPos;
	} 
}
