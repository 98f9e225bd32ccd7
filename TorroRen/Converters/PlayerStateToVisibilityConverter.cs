/*
 * Maps a PlayerState to one of two configurable Visibility values, so a binding can show or hide
 * an element depending on the state.
 */
using TorroRen.UserControls;
using System;
using System.Windows;

namespace TorroRen.Converters
{
    public class PlayerStateToVisibilityConverter : OneWayConverterBase<PlayerState, Visibility>
    {
        public Visibility PlayingVisibility { get; set; }
        public Visibility PausedVisibility { get; set; }

        public override Visibility Convert(PlayerState state, object parameter)
        {
            // Only Playing and Paused are handled; any other value, such as an out-of-range cast,
            // throws ArgumentException.
            if (state == PlayerState.Playing)
                return PlayingVisibility;
            else if (state == PlayerState.Paused)
                return PausedVisibility;
            else
                throw new ArgumentException("State not supported", nameof(state));
        }
    }
}
