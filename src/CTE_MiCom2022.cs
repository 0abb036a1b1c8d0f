/*
 * Holds shared integer constants in two groups: hexadecimal identifiers, and a series of b__
 * flags. Each flag is a distinct power of two from 0x0001 to 0x8000, so flags can be combined with
 * | into one 16-bit word and tested with &. For example, b__Close__ | b__ComLost__ gives 0x4080,
 * and ANDing that with b__Close__ is non-zero.
 */
namespace DaldeTia {
  public static class CTE_MiCom2022 {
    public const int __MIMU__ = 0x241C;
    public const int __MIBL__ = 0x241D;
    public const int __MIP505_S1__ = 0x241E;

    public const int __XON_BOOT__ = 0x2366;
    public const int __BDU_MAC__ = 0x241B;
    public const int __MAC23__ = 0x23B2;
    public const int __MAC34__ = 0x23B6;
    public const int __SERIMER__ = 0x23BA;
    public const int __DPM8600__ = 0x2198;
    public const int __MACEXPERT__ = 0x0F02;
    public const int __SM4F__ = 0x2372;

    public const int b__RepInTrame__ = 0x0001;
    public const int b__MacConverter__ = 0x0002;
    public const int b__DefTimeOut__ = 0x0004;
    public const int b__DefPort__ = 0x0008;
    public const int b__DefDriver__ = 0x0010;
    public const int b__DefBaudrate__ = 0x0020;
    public const int b__ErrMacConverter = 0x0040;
    public const int b__Close__ = 0x0080;
    public const int b__OpenSend__ = 0x0100;
    public const int b__OutOfRange__ = 0x0200;
    public const int b__Control__ = 0x0400;
    public const int b__RecepFailed__ = 0x0800;
    public const int b__EmisFailed__ = 0x1000;
    public const int b__RecepTimeOut__ = 0x2000;
    public const int b__ComLost__ = 0x4000;
    public const int b__Fail_ERROR__ = 0x8000;
  }
}
