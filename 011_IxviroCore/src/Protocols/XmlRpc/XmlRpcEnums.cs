/*
 * Defines the value kinds, mapping policy and leniency options used by the XML-RPC protocol code.
 */
using System;

namespace Ixviro.Core.Protocols.XmlRpc
{
    public enum XmlRpcType
    {
        /// <summary>
        /// Because tInvalid is zero, an uninitialized XmlRpcType reads as tInvalid.
        /// </summary>
        tInvalid = 0,
        tInt32 = 1,
        tInt64 = 2,
        tBoolean = 3,
        tString = 4,
        tDouble = 5,
        tDateTime = 6,
        tBase64 = 7,
        tStruct = 8,
        tHashtable = 9,
        tArray = 10,
        tMultiDimArray = 11,
        tVoid = 12
    };

    public enum MappingAction
    {
        Ignore = 0,
        Error = 1
    }

    /// <summary>
    /// Options combine bitwise. All equals 0x7fff, which sets the six named bits plus every unused
    /// bit up to 0x4000.
    /// </summary>
    [Flags]
    public enum XmlRpcNonStandard
    {
        None = 0,
        AllowStringFaultCode         = 0x01,
        AllowNonStandardDateTime     = 0x02,
        IgnoreDuplicateMembers       = 0x04,
        MapZerosDateTimeToMinValue   = 0x08, // Many Java/PHP implementations use 0 for dates
        MapEmptyDateTimeToMinValue   = 0x10, // Map "" to MinValue rather than Now
        AllowInvalidHTTPContent      = 0x20, // eg missing content-type
        All                          = 0x7fff
    }
}
