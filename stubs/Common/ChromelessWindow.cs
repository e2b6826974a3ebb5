// Stand-in for the vendor's Common library: a window without the system frame.
using System;
using System.Windows;
using System.Windows.Input;

namespace Common
{
    public class ChromelessWindow : Window
    {
        /// <summary>Drag the window with the left mouse button.</summary>
        public bool Moveable { get; set; }

        /// <summary>The window leaves the mouse to its content and is not dragged.</summary>
        public bool DontCaptureMouseEvents { get; set; }

        /// <summary>Where an unhandled left press fell; the drag starts only once the pointer moves from it.</summary>
        private Point? dragStart;

        public ChromelessWindow()
        {
            MouseLeftButtonDown += (sender, e) =>
            {
                if (Moveable && !DontCaptureMouseEvents && e.ButtonState == MouseButtonState.Pressed)
                    dragStart = e.GetPosition(this);
            };
            // DragMove swallows the button release, so a plain click is left to deliver its MouseUp.
            MouseMove += (sender, e) =>
            {
                if (dragStart == null)
                    return;
                Vector moved = e.GetPosition(this) - dragStart.Value;
                if (e.LeftButton != MouseButtonState.Pressed)
                    dragStart = null;
                else if (Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance
                    || Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    dragStart = null;
                    DragMove();
                }
            };
        }

        /// <summary>Sets the frameless look; called right after InitializeComponent.</summary>
        public void Init()
        {
            WindowStyle = WindowStyle.None;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        public bool Resizable
        {
            get { return ResizeMode != ResizeMode.NoResize; }
            set { ResizeMode = value ? ResizeMode.CanResizeWithGrip : ResizeMode.NoResize; }
        }

        public bool Maximized
        {
            get { return WindowState == WindowState.Maximized; }
            set { WindowState = value ? WindowState.Maximized : WindowState.Normal; }
        }

        public bool Minimized
        {
            get { return WindowState == WindowState.Minimized; }
            set { WindowState = value ? WindowState.Minimized : WindowState.Normal; }
        }

        public void CenterOnParent(Window parent)
        {
            if (TakeOwner(parent))
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>Shows the window modally over owner; true when it closes with DialogResult true.</summary>
        public bool ShowModal(Window owner)
        {
            TakeOwner(owner);
            return ShowDialog() == true;
        }

        /// <summary>A minimized owner would hide the window it owns, so it is not taken. WPF refuses a new
        /// Owner once a dialog shows, so a showing window keeps the owner it has.</summary>
        private bool TakeOwner(Window owner)
        {
            if (owner == null || owner == this || !owner.IsLoaded || owner.WindowState == WindowState.Minimized)
                return false;
            if (Owner != owner && !IsVisible)
                Owner = owner;
            return Owner == owner;
        }
    }
}
