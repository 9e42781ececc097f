using UnityEngine;

public partial class ARSupportCheck : MonoBehaviour
{
    public GameObject Denied;

    // Start is called before the first frame update
    void Start()
    {
    	if (!IsSupportingAR()) {
    		Denied.SetActive(true);
    	} else {
    		Denied.SetActive(false);
    	}
    }

    bool IsSupportingAR() {
    	return true;
	}
}
