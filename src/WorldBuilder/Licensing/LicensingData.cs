/*
 * Flags enum of license traits, one bit each from 1 to 1024, so a license can combine several,
 * e.g. Student | Subscription = 68.
 */
using System;
namespace WorldBuilder.Licensing
{
    [Flags]
    public enum LicenseType
    {
        Normal = 1 << 0,
        Developer = 1 << 1,
        Student = 1 << 2,
        Group = 1 << 3,
        Individual = 1 << 4,
        Perpetual = 1 << 5,
        Subscription = 1 << 6,
        Limited = 1 << 7,
        Commercial = 1 << 8,
        Beta = 1 << 9,
        Test = 1 << 10
    }
}
