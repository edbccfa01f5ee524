using System;
using UnityEngine;
using Random = UnityEngine.Random;


/// <summary>
/// Kinds of backstory element; TRAINER and SKILL differ in the level and variance of the skill
/// granted.
/// </summary>
public enum BackstoryElementTypes
{
    TRAINER, // a high level/variance skill
    SKILL, // a low level/variance skill
    FLAW,
    NEGREL,
    POSREL
}
