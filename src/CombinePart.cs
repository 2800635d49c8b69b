/*
 * Adds nothing to ItemBase; it only gives combine parts their own component type.
 */
using UnityEngine;
using UnityEngine.Events;

public class CombinePart : ItemBase
{
    
}
