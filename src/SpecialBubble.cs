/*
 * A BubbleType subclass that adds no members of its own.
 */
using UnityEngine;

public class SpecialBubble : BubbleType {
}
