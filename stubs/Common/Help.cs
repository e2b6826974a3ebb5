// Stand-in for the vendor's Common library: help bubbles beside their targets.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace Common
{
    public class HelpPlacements
    {
        public enum HelpPlacement
        {
            Top,
            Right,
            Bottom,
            Left,
            Above,
            TopRight,
            BottomLeft,
        }
    }

    /// <summary>A bubble with a text beside its target, shown after a delay.</summary>
    public class HelpWindow
    {
        private readonly Popup popup;
        private readonly DispatcherTimer timer;

        public HelpWindow(FrameworkElement target, HelpPlacements.HelpPlacement placement, string text, int delay = 0, double offsetX = 0, double offsetY = 0)
        {
            popup = new Popup
            {
                PlacementTarget = target,
                Placement = Map(placement),
                HorizontalOffset = offsetX,
                VerticalOffset = offsetY,
                AllowsTransparency = true,
                Child = new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(255, 255, 225)),
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(6),
                    MaxWidth = 260,
                    Child = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap },
                },
            };
            timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(delay) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                popup.IsOpen = true;
            };
        }

        private static PlacementMode Map(HelpPlacements.HelpPlacement placement)
        {
            switch (placement)
            {
                case HelpPlacements.HelpPlacement.Right: return PlacementMode.Right;
                case HelpPlacements.HelpPlacement.Bottom:
                case HelpPlacements.HelpPlacement.BottomLeft: return PlacementMode.Bottom;
                case HelpPlacements.HelpPlacement.Left: return PlacementMode.Left;
                default: return PlacementMode.Top;
            }
        }

        public void Show()
        {
            timer.Start();
        }

        public void Close()
        {
            timer.Stop();
            popup.IsOpen = false;
        }
    }

    public static class ShowHelpManager
    {
        public static List<HelpWindow> ShowWindows { get; } = new List<HelpWindow>();

        public static void ShowHelp()
        {
            ShowWindows.ForEach(window => window.Show());
        }

        public static void AbortHelp()
        {
            ShowWindows.ForEach(window => window.Close());
        }

        /// <summary>Closes the listed bubbles and empties the list.</summary>
        public static void CleanHelpWindow()
        {
            AbortHelp();
            ShowWindows.Clear();
        }
    }
}
