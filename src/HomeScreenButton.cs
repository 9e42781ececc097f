/*
 * Toggles an Animator bool named "Open" for a home-screen button. Enabling resets it to closed,
 * Click flips it and Close forces it closed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Class in charge of keeping track of the home screen buttons
/// 
/// </summary>
public class HomeScreenButton : MonoBehaviour
{
    Animator m_animator;
    public bool AnimationBoolTrigger;


    void OnEnable()
    {
        AnimationBoolTrigger = false;
        // Fetched on each enable, so OnEnable must run before Click or Close.
        m_animator = GetComponent<Animator>();
        m_animator.SetBool("Open", AnimationBoolTrigger);
    }

    public void Click()
    {
        AnimationBoolTrigger = !AnimationBoolTrigger;
        m_animator.SetBool("Open", AnimationBoolTrigger);
    }

    public void Close()
    {
        AnimationBoolTrigger = false;
        m_animator.SetBool("Open", AnimationBoolTrigger);
    }    
}
