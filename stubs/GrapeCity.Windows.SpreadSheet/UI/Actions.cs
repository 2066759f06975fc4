// Stand-in for GrapeCity Spread for WPF (GrapeCity.Windows.SpreadSheet.UI): key strokes, the actions a key map
// binds to them, and the positions used when scrolling a row or column into view.
using System;
using System.Windows.Input;

namespace GrapeCity.Windows.SpreadSheet.UI
{
    /// <summary>A key with its modifiers; equal strokes are equal keys of the key map.</summary>
    public readonly record struct KeyStroke(Key Key, ModifierKeys Modifiers);

    /// <summary>What a key map runs for a key stroke.</summary>
    public delegate void SpreadAction(object sender, ActionEventArgs e);

    public class ActionEventArgs : EventArgs
    {
        /// <summary>Set by the action when it dealt with the key; the key press is then marked handled.</summary>
        public bool Handled { get; set; }
    }

    /// <summary>Where a row is placed in the viewport when it is scrolled into view.</summary>
    public enum VerticalPosition
    {
        Top,
        Center
    }

    /// <summary>Where a column is placed in the viewport when it is scrolled into view.</summary>
    public enum HorizontalPosition
    {
        Center,
        Right
    }
}
