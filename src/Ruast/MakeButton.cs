/*
 * Carries one button's settings as plain public string fields.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ruast
{
    public class MakeButton
    {
        public string id, name, action, parameter, icon;
    }
}
