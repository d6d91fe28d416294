/*
 * Names the two byte orders, little-endian and big-endian, as an enum.
 */
using System.Dynamic;
namespace Ixviro.Media
{
    public enum ByteEncodings { LittleEndian, BigEndian }
}
