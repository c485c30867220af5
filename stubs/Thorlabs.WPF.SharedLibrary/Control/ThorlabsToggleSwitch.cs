// Replaces Thorlabs' shared library (Thorlabs.WPF.SharedLibrary): the on/off switch.
using System.Windows.Controls.Primitives;

namespace Thorlabs.WPF.SharedLibrary.Control
{
    public class ThorlabsToggleSwitch : ToggleButton
    {
    }
}
