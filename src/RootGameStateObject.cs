/*
 * Declares a memberless marker attribute that may only be applied to fields.
 */
using System;
[AttributeUsage(AttributeTargets.Field)]
public class RootGameStateObject : Attribute
{
}
