/*
 * A Prop3D subtype that adds no behaviour and inherits everything from Prop3D.
 */
using UnityEngine;

namespace AlriVex
{
    public class Elevator3D : Prop3D
    {


    }
}
