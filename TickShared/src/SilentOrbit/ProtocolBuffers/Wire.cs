/*
 * Protocol Buffers wire types; values match the encoding's standard type numbers.
 */
namespace SilentOrbit.ProtocolBuffers
{
	public enum Wire
	{
		Varint = 0,
		Fixed64 = 1,
		LengthDelimited = 2,
		Fixed32 = 5,
	}
}
