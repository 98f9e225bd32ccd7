/*
 * Two player states; the default value is Paused, which is 0.
 */
using TorroRen.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace TorroRen.UserControls
{
    public enum PlayerState { Paused, Playing }
}
