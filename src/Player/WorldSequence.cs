/*
 * Common entry point that interactive scene scripts override; each subclass interprets id and
 * values its own way.
 */
using UnityEngine;

namespace AlriVex {
    public abstract class WorldSequence : MonoBehaviour {

        public abstract void Function(int id, params int[] values);
	}
}
