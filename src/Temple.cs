/*
 * Adds nothing to BaseBuild. GridData blesses around cells marked as Temple.
 */
using UnityEngine;

public class Temple : BaseBuild
{
}
