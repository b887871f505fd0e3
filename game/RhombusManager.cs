/*
 * Builds a row of marker prefabs spaced evenly between two points under a new container object. It
 * then highlights one marker at a time by switching each marker's on and off children. initRhombus
 * must run before updateRhombus, which reads the list that initRhombus fills.
 */
using UnityEngine;
using game;
using System.Collections.Generic;

public class RhombusManager : MonoBehaviour
{
	[SerializeField]
	private GameObject prefab_;

	private List<GameObject> rhombusList_;

	public void initRhombus(GameObject parent, Vector3 left, Vector3 right, int rhombusNum)
	{
		GameObject obj = new GameObject();

		obj.layer = parent.layer;
		obj.transform.parent = parent.transform;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		obj.name = "rhombusListObj";
		
		float width = right.x - left.x;
		
		rhombusList_ = new List<GameObject>();

		for (int i = 0; i < rhombusNum; i++) {
			
			GameObject rhombus = Instantiate(prefab_, new Vector3(0,0,0), Quaternion.identity) as GameObject;
			rhombus.layer = obj.layer;
			rhombus.transform.parent = obj.transform;
			
			Vector3 pos = left;
			
			// The markers split the width into rhombusNum + 1 equal gaps, which leaves both ends
			// empty. With left.x 0, right.x 400 and three markers, they sit at 100, 200 and 300.
			pos.x = width/(rhombusNum + 1)*(i+1) + left.x;
			
			rhombus.transform.localPosition = pos;
			rhombus.transform.localScale = Vector3.one;
			rhombusList_.Add(rhombus);

			GameObject off = rhombusList_[i].transform.FindChild("mrark_cir_off").gameObject;
			GameObject on = rhombusList_[i].transform.FindChild("mrark_cir_on").gameObject;

			off.layer = rhombus.layer;
			on.layer = rhombus.layer;
		}
	}
	
	public void updateRhombus(int index)
	{
		for (int i = 0; i < rhombusList_.Count; i++) {
			GameObject off = rhombusList_[i].transform.FindChild("mrark_cir_off").gameObject;
			GameObject on = rhombusList_[i].transform.FindChild("mrark_cir_on").gameObject;
			// An index outside the list turns every marker off.
			if (index == i) {
				off.SetActive(false);
				on.SetActive(true);
			} else {
				off.SetActive(true);
				on.SetActive(false);
			}
		}
	}
}
