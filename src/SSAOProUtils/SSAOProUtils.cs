/*
 * Declares attribute types whose constructors ignore every argument, so applying them stores no
 * URL, alpha, HDR or brightness settings on the attribute.
 */
namespace SSAOProUtils
{
    using System;
    using UnityEngine;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class HelpURLAttribute : Attribute
    {
        public HelpURLAttribute(string url) {}
    }

    public class ColorUsageAttribute : PropertyAttribute
    {
        public ColorUsageAttribute(bool showAlpha) {}
        public ColorUsageAttribute(bool showAlpha, bool hdr, float minBrightness, float maxBrightness, float minExposureValue, float maxExposureValue) {}
    }
}
