/*
 * Runs world changes when an object tagged "FPC" enters the collider, or exits it when onEnter is
 * false: flips each listed sequence's playback, deactivates then activates listed objects, and
 * updates the optional level transferer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlriVex
{
[RequireComponent(typeof(Collider))]
public class TriggerWorld : MonoBehaviour
{
    public bool runOnce = false;
    [ReadOnly]
    public bool hasRan = false;
    public bool onEnter = true;

    public List<SequenceObject> sequenceObjects;
    public List<GameObject> disableObjects;
    public List<GameObject> enableObjects;
    public LevelTransferer level3D;

    public void OnTriggerEnter(Collider other)
    {
        if( onEnter )
        {
            if(other.CompareTag("FPC"))
                Run();
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if( !onEnter )
        {
            if(other.CompareTag("FPC"))
                Run();
        }
    }

    public void Run()
    {
        // hasRan is set by every run, so with runOnce a later call returns before any step.
        if( runOnce && hasRan )
            return;

        for (int i = 0; i < sequenceObjects.Count; i++)
        {
            sequenceObjects[i].Play( !sequenceObjects[i].isPlaying );
        }

        for (int i = 0; i < disableObjects.Count; i++)
        {
            disableObjects[i].SetActive( false );
        }

        // Enabling runs after disabling, so an object in both lists ends active.
        for (int i = 0; i < enableObjects.Count; i++)
        {
            enableObjects[i].SetActive( true );
        }

        if(level3D)
            level3D.Update3DLevel();

        hasRan = true;
    }
}
}
