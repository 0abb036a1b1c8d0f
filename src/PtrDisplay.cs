namespace DaldeTia {
  /// <summary>
  /// eq. typedef void (*TypeDelegate_DisplayData) (byte[] _data, int _Nb);
  /// </summary>
  internal static class PtrDisplay {
    /// <summary>
    /// Receives a byte buffer and an _Nb count to display.
    /// </summary>
    internal delegate void TypeDelegate_AsciiViewDisplay(byte[] _data, int _Nb);
  }
}
