/*
 * Binds one key with an exact Ctrl, Shift and Alt combination to an action on a form. KeyPreview
 * lets the form see the key before its focused control, and each call adds another handler.
 */
using System;
using System.Windows.Forms;

namespace DaldeTia.MiTools {
  /// <summary>
  /// une gestion des touches de fonction
  /// </summary>
  internal class Mi_FnKeys {
    public static void MapFunctionKey(Keys theKey_, Action fnc_, bool withCTRL_, bool withSHIFT_, bool withALT_, Form form_) {
      form_.KeyPreview = true;
      form_.KeyDown += (sender, e) => {
        if (e.KeyCode == theKey_ && e.Control == withCTRL_ && e.Shift == withSHIFT_ && e.Alt == withALT_) {
          fnc_();
        }
      };
    }
  }
}
