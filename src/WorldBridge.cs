/*
 * Shows or hides the bridgeConnected objects together with recording a Link3D; Awake starts
 * everything hidden, and when an object tagged "FPC" enters the trigger while a link is assigned,
 * that link's used value is set to true.
 */
using UnityEngine;
using System.Collections.Generic;
using AlriVex;

public class WorldBridge : MonoBehaviour
{
    [ReadOnly]
    public string portalA;
    [ReadOnly]
    public string portalB;

    [Header("Visable when bridge is connected")]
    [SerializeField]
    List<GameObject> bridgeConnected;

    [ReadOnly]
    public Link3D assignedLink;

    // Use this for initialization
	void Awake ()
    {
        EnableBridge(false);
    }

    public void EnableBridge(bool value, Link3D assignedLink = null)
    {
        for (int i = 0; i < bridgeConnected.Count; i++)
        {
            bridgeConnected[i].SetActive(value);
        }

        // Calling with only the bool resets assignedLink to null, so later trigger entries mark
        // nothing.
        this.assignedLink = assignedLink;
    }

    public void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("FPC") && assignedLink)
        {
            assignedLink.used.Value = true;
            Debug.Log("Bridge is now Used", gameObject);
        }
    }
}
