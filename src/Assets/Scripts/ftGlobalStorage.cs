/*
 * Declares a ScriptableObject type that adds no fields or methods of its own.
 */
using UnityEngine;

public class ftGlobalStorage : ScriptableObject
{
}
