/*
 * Clicks this object's Button when Escape, Android's back key, is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class AndroidBack : MonoBehaviour
{
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            Button button = this.GetComponent<Button>();
            button.onClick.Invoke();
        }
    }
}
