/*
 * Builds and recognises a fixed five-byte echo message: a header byte followed by four constant
 * bytes.
 */
using UdpKit;

namespace UdpKit.Protocol {
  class Echo {

    private const byte MESSAGE_HEADER = 0xFE;
    private const byte MAGICA = 0xAA;
    private const byte MAGICB = 0x45;
    private const byte MAGICC = 0x60;
    private const byte MAGICD = 0x3F;
    private const int ECHOLENGTH = 5;

    public static bool IsEcho(byte[] bytes) {
      if (bytes == null || bytes.Length < ECHOLENGTH)
      {
        return false;
      }
      // Only the first five bytes are checked, so a longer array with that prefix also counts as
      // an echo.
      return bytes[0] == MESSAGE_HEADER && bytes[1] == MAGICA && bytes[2] == MAGICB && bytes[3] == MAGICC && bytes[4] == MAGICD;
    }

    public static byte[] MessageBytes() {
      return new byte[] { MESSAGE_HEADER, MAGICA, MAGICB, MAGICC, MAGICD };
    }
  }
}
