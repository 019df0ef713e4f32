/*
 * On Start, sets the assigned Animator's Fly trigger once.
 */
using UnityEngine;

public class FlyingParrotController : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        model.SetTrigger( "Fly" );
    }

	

    [SerializeField] private Animator model;
}
