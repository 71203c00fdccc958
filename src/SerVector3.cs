/*
 * A serializable x, y, z float triple that converts implicitly to and from Unity's Vector3 by
 * copying each component.
 */
using System;
using UnityEngine;

[Serializable]
public struct SerVector3
{
    public SerVector3(float a,float b, float c) 
    { 
        x = a; 
        y = b; 
        z = c; 
    }
    public float x;
    public float y;
    public float z;

    public static implicit operator SerVector3(Vector3 v)
    {
        return new SerVector3 { x = v.x, y = v.y, z = v.z };
    }

    public static implicit operator Vector3(SerVector3 v)
    {
        return new Vector3 { x = v.x, y = v.y, z = v.z };
    }
}
