using System;

namespace Ixviro.Core.Enums
{
    /// <summary>
    /// MetaDataSupports enumeration will specify whether multi media format has
    /// one or more frames to store metadata
    /// </summary>
    [Flags]
    public enum MetaDataSupports
    {
        /// <summary>
        /// With Flags, a format supporting both gives Global | ByFrame = 3. Test with a mask or
        /// HasFlag, not equality.
        /// </summary>
        None = 0,
        Global = 1,
        ByFrame = 2
    }

    /// <summary>
    /// TaskStatus enumeration will contain all tasks statuses has it can be used in log system
    /// </summary>
    public enum TaskStatus
    {
        /// <summary>
        /// None is the default, so an unset status is neither success nor failure.
        /// </summary>
        None = 0,
        Success = 1,
        Unchanged = 2,
        Failed = 3
    }

    /// <summary>
    /// Multiple of measure
    /// </summary>
    public enum WeightUnits : long
    {
        /// <summary>
        /// Each unit is 1024 times the one before, e.g. 5 * (long)MegaByte = 5242880 bytes. The
        /// long type is needed because TeraByte, 2^40, exceeds int.
        /// </summary>
        Byte     = 1,
        KiloByte = 1024,
        MegaByte = 1048576,
        GigaByte = 1073741824,
        TeraByte = 1099511627776
    }

    /// <summary>
    /// SystemArchitecture enumeration will be contain all system architectures has hardware
    /// can support such as : 64 bit and 32 bit
    /// </summary>
    public enum SystemArchitectures : short
    {
        None = 0,
        /// <summary>
        /// Values are the pointer size in bytes, 4 or 8.
        /// </summary>
        x86  = 4, // 32 Bit Architecture
        x64  = 8,  // 64 Bit Architecture
    }
}
