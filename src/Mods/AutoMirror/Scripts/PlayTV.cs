/*
 * Plays the movie texture on this object's renderer material when the component starts, looping it
 * endlessly.
 */
using UnityEngine;

namespace AlriVex
{
[RequireComponent(typeof(MovieTexture))]
public class PlayTV : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
        MovieTexture myMovie = (MovieTexture)this.GetComponent<Renderer>().material.mainTexture;
        myMovie.loop         = true;
        myMovie.Play();

    }
	
}
}
